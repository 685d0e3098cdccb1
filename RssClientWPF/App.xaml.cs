/*
 * Shows the main window, then starts a socket server whose service receives that window's handle
 * and a configured send size, listening on the address and port from Settings. The server is
 * stopped on exit.
 */
using System.Net;
using System.Windows;
using System.Windows.Interop;
using ALAZ.SystemEx.NetEx.SocketsEx;

namespace RssClientWPF
{
    public partial class App : Application
    {
        private SocketServer _server;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            MainWindow = new MainWindow();
            MainWindow.Show();

            // The window is shown first, since WindowInteropHelper gives a zero handle until its
            // native window exists.
            var tmpService = new RssClientSocketService(new WindowInteropHelper(MainWindow).Handle);
            tmpService.MaxSendSize = RssClientWPF.Properties.Settings.Default.maxSendSize;

            _server = new SocketServer(tmpService);
            _server.AddListener("RssClient", new IPEndPoint(IPAddress.Parse(RssClientWPF.Properties.Settings.Default.listenAddress), RssClientWPF.Properties.Settings.Default.listenPort));
            _server.Start();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Null when startup failed before the server was assigned.
            _server?.Stop();
            base.OnExit(e);
        }
    }
}
