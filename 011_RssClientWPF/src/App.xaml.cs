using System.Net;
using System.Windows;
using System.Windows.Interop;
using ALAZ.SystemEx.NetEx.SocketsEx;
using NLog;

namespace RssClientWPF
{
    public partial class App : Application
    {
        private static Logger _logger = LogManager.GetLogger("App");
        private SocketServer _server;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            MainWindow = new MainWindow();
            MainWindow.Show();

            var tmpService = new RssClientSocketService(new WindowInteropHelper(MainWindow).Handle);
            tmpService.MaxSendSize = RssClientWPF.Properties.Settings.Default.maxSendSize;

            var tmpEndPoint = new IPEndPoint(IPAddress.Parse(RssClientWPF.Properties.Settings.Default.listenAddress), RssClientWPF.Properties.Settings.Default.listenPort);
            _server = new SocketServer(tmpService);
            _server.AddListener("RssClient", tmpEndPoint);
            _server.Start();

            _logger.Info("Listening on {0}", tmpEndPoint);
            ((MainWindow)MainWindow).ShowEndPoint(tmpEndPoint.ToString());
        }

        protected override void OnExit(ExitEventArgs e)
        {
            if (_server != null)
            {
                _server.Stop();
                _server = null;
            }

            base.OnExit(e);
        }
    }
}
