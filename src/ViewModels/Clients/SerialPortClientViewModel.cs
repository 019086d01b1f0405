/*
 * Specializes the client view model for a serial-port client: it casts the shared model on each
 * access and passes connect requests, by port name or by host and TCP port, to that model.
 */
using HUDP.Common.Clients;

namespace HUDPClient.ViewModels.Clients
{
    public class SerialPortClientViewModel : ClientViewModel
    {
        protected SerialPortClient SerialPortClientModel => (SerialPortClient)Model;

        public SerialPortClientViewModel(SerialPortClient model) : base(model)
        {
        }

        public void Connect(string serialPortName)
        {
            SerialPortClientModel.Connect(serialPortName);
        }

        public void ConnectTcp(string hostname, int port)
        {
            SerialPortClientModel.ConnectTcp(hostname,port);
        }
    }
}
