/*
 * Runs a job supplied by the caller on a thread-pool task once the window has loaded. The job gets
 * the dialog so it can report progress through Header and Value. Both are dependency properties,
 * and DataContext is the window itself so they can be bound. A failure is kept in Exception for
 * the code that opened the dialog.
 */
using System;
using System.Threading.Tasks;
using System.Windows;

namespace Belvoto.Plugins.ImportPlugin
{
    public partial class ProgressDialog : Window
    {
        private Func<ProgressDialog, Task> _run;

        public string Header { get => (string)GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public Exception Exception { get; private set; }
        public static DependencyProperty HeaderProperty = DependencyProperty.Register(nameof(Header), typeof(string), typeof(ProgressDialog), new PropertyMetadata("Progress"));
        public static DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(double), typeof(ProgressDialog), new PropertyMetadata(0d));

        public ProgressDialog(Func<ProgressDialog, Task> run)
        {
            InitializeComponent();
            DataContext = this;

            _run = run;
            // Starting from Loaded means the job begins only once the window is shown.
            Loaded += ProgressDialog_Loaded;
        }

        private async void ProgressDialog_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The job runs off the UI thread, so it must use the dialog's dispatcher to set
                // Header or Value.
                await System.Threading.Tasks.Task.Run(() => _run(this));
            }
            catch (Exception ex)
            {
                // Failures from the job are shown to the user here. A failed job does not close
                // the window itself: it is closed here and the failure kept for the owner.
                MessageBox.Show(ex.ToString(), "Import plugin Error", MessageBoxButton.OK, MessageBoxImage.Error);
                Exception = ex;
                Close();
            }
        }
    }
}
