using System.Windows;

namespace RssClientWPF
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        public void ShowEndPoint(string endPoint)
        {
            StatusText.Text = "Listening on " + endPoint;
        }
    }
}
