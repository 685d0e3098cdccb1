/*
 * Main window, which only loads its XAML layout; App shows it.
 */
using System.Windows;

namespace RssClientWPF
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
