using System.IO;
using System.Reflection;
using System.Text;
using System.Windows;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;

namespace HUDPClient
{
    public partial class App : Application
    {
        /// <summary>
        /// The program's log, Logs/HUDPClient.log under the working directory.
        /// </summary>
        public static readonly ILog Log = LogManager.GetLogger(typeof(App));

        protected override void OnStartup(StartupEventArgs e)
        {
            // Code page 1251, for the CSV files the distance meter view writes.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            var layout = new PatternLayout("%date %-5level %message%newline%exception");
            layout.ActivateOptions();
            var appender = new FileAppender { File = Path.Combine("Logs", "HUDPClient.log"), Layout = layout, Encoding = Encoding.UTF8 };
            appender.ActivateOptions();
            BasicConfigurator.Configure(LogManager.GetRepository(Assembly.GetEntryAssembly()), appender);

            base.OnStartup(e);
        }
    }
}
