/*
 * Holds one row of a hex dump: a storage offset and its bytes, with the bytes formatted once into
 * text by MainTabView.ByteArrayToString. The offset text is built on each read from the offset's
 * bytes in reversed order. A second constructor pads the start of the text so that a row beginning
 * partway through stays aligned with full rows.
 */
using System;
using System.Linq;
using System.Text;
using HUDPClient.Helpers;
using HUDPClient.Views.Tabs.Main;

namespace HUDPClient.ViewModels.Clients.Devices.Common
{
    public class StorageRowViewModel : NotifyPropertyChanged
    {
        private string _dataString;
        public uint Offset { get; }

        public byte[] Data { get; }

        public string OffsetString
        {
            // On a little-endian machine, BitConverter gives the lowest byte first, and Reverse
            // puts the highest first: 0x120 becomes 20 01 00 00, which is shown in the order 00 00
            // 01 20.
            get { return MainTabView.ByteArrayToString(BitConverter.GetBytes(Offset).Reverse().ToArray(), colNum:-1); }
        }

        public string DataString
        {
            get { return _dataString; }
            // The setter lets the text change after construction, while Data and Offset stay
            // fixed.
            set
            {
                _dataString = value;
                RaisePropertyChanged("DataString");
            }
        }

        public StorageRowViewModel(uint offset, byte[] data)
        {
            Offset = offset;
            Data = data;
            _dataString = MainTabView.ByteArrayToString(data, " ", colNum: -1);
        }
        /// <summary>
        /// dataOffset is the number of byte positions missing at the start of the row; each gets
        /// three spaces, so dataOffset 5 adds 15 spaces before the first byte.
        /// </summary>
        public StorageRowViewModel(uint offset, int dataOffset, byte[] data)
        {
            Offset = offset;
            Data = data;
            _dataString = "";
            for (int i = 0; i < dataOffset; i++)
            {
                _dataString += "   ";
            }
            _dataString += MainTabView.ByteArrayToString(data, " ", colNum: -1);
        }
    }
}
