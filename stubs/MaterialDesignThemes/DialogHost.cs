// Stand-in for the MaterialDesignThemes.Wpf dialog host (MaterialDesignInXAML toolkit), not rebuilt here:
// only CloseDialogCommand, DialogHostEx.ShowDialog and the XAML namespace mapping that the import plug-in uses.
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf
{
    public class DialogHost
    {
        /// <summary>
        /// Closes the dialog that holds the element it is executed on; the command parameter becomes the
        /// result of the ShowDialog task (null when there is none).
        /// </summary>
        public static readonly RoutedCommand CloseDialogCommand = new RoutedCommand("CloseDialog", typeof(DialogHost));
    }

    public static class DialogHostEx
    {
        /// <summary>
        /// Shows content modally over the window and completes with the parameter that
        /// DialogHost.CloseDialogCommand was executed with, or null when the dialog was closed otherwise.
        /// </summary>
        public static Task<object> ShowDialog(this Window window, object content)
        {
            var result = new TaskCompletionSource<object>();
            object parameter = null;

            var dialog = new Window
            {
                Owner = window,
                Title = window.Title,
                Content = content,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false
            };
            dialog.CommandBindings.Add(new CommandBinding(DialogHost.CloseDialogCommand, (sender, e) =>
            {
                parameter = e.Parameter;
                dialog.Close();
            }));
            dialog.Closed += (sender, e) => result.TrySetResult(parameter);
            dialog.ShowDialog();

            return result.Task;
        }
    }
}
