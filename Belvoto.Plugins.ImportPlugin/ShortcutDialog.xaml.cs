/*
 * A dialog body that binds to itself so the view can edit a shortcut string. Pressing OK closes
 * the enclosing DialogHost with the entered text as the dialog's result.
 */
using System.Windows;
using System.Windows.Controls;
using MaterialDesignThemes.Wpf;
using System.ComponentModel;

namespace Belvoto.Plugins.ImportPlugin
{
    public partial class ShortcutDialog : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public string EnteredShortcut
        {
            get { return _enteredShortcut; }
            set { _enteredShortcut = value; NotifyPropertyChanged("EnteredShortcut"); }
        }
        private string _enteredShortcut = "";

        public ShortcutDialog(string Shortcut)
        {
            // Set before InitializeComponent so the XAML bindings resolve against this control.
            this.DataContext = this;
            InitializeComponent();
            EnteredShortcut = Shortcut;
        }

        private void bntOkClick(object sender, RoutedEventArgs e)
        {
            // The button is the command target, so the routed command reaches the enclosing
            // DialogHost, which takes the string as its result.
            DialogHost.CloseDialogCommand.Execute(EnteredShortcut, btnOK);
        }
    }
}
