/*
 * Collects image files to import, the view set slot each one goes to, and the import settings, all
 * held in a bindable context that the dialog's XAML uses as its data context. The constructor
 * copies the given settings and one slot name per view set item into that context. Browsing adds
 * the chosen files to the image list, and clearing empties it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using DalviLio;
using Microsoft.Win32;
using OnepixPlugins.Study;

namespace Belvoto.Plugins.ImportPlugin
{
    /// <summary>
    /// Chooses the files to import, the slot of the view set each goes to, and the import settings.
    /// Accept closes the dialog host with true, Cancel with false.
    /// </summary>
    public partial class ImportDialog : UserControl
    {
        public class ImportDialogContext : BasePropertyChange
        {
            public int Compression { get => GetValue<int>(0); set => SetValue(value); }
            public int Size { get => GetValue<int>(0); set => SetValue(value); }
            public bool IsCustomDate { get => GetValue<bool>(false); set => SetValue(value); }
            public DateTime SelectedDate { get => GetValue<DateTime>(DateTime.Today); set => SetValue(value); }
            public string Comment { get => GetValue<string>(""); set => SetValue(value); }
            public bool IsDeleteImagesAfterImport { get => GetValue<bool>(false); set => SetValue(value); }
            public ObservableCollection<ImageItem> ImportImages { get; } = new ObservableCollection<ImageItem>();

            /// <summary>
            /// The slots of the view set, named as the import looks them up: "ImageBuf" and the slot number.
            /// </summary>
            public List<string> ViewSetItemNames { get; } = new List<string>();
        }

        private readonly IOnepixStudyPluginContext _studyPluginContext;

        public ImportDialogContext DialogContext { get; } = new ImportDialogContext();

        public ImportDialog(int compression, int size, bool deleteImagesAfterImport, ICalmelinViewSet viewSet, IOnepixStudyPluginContext studyPluginContext)
        {
            _studyPluginContext = studyPluginContext;

            DialogContext.Compression = compression;
            DialogContext.Size = size;
            DialogContext.IsDeleteImagesAfterImport = deleteImagesAfterImport;
            foreach (ICalmelinViewSetItem viewSetItem in viewSet.ViewSetItems)
            {
                // Slot names follow the order of ViewSetItems; an item numbered 3 gives
                // "ImageBuf3".
                DialogContext.ViewSetItemNames.Add("ImageBuf" + viewSetItem.Number);
            }

            // The context is set before InitializeComponent, so bindings created while the XAML
            // loads already find DialogContext.
            DataContext = DialogContext;
            InitializeComponent();
        }

        public void ClearAllElements()
        {
            // Only the image list is cleared; the settings and slot names stay.
            DialogContext.ImportImages.Clear();
        }

        private void btnBrowseClick(object sender, RoutedEventArgs e)
        {
            var fileDialog = new OpenFileDialog
            {
                Multiselect = true,
                Filter = Properties.Resources.AllImagesLabel + "|*.jpg;*.jpeg;*.png;*.bmp;*.tif;*.tiff"
            };
            // ShowDialog returns a nullable bool, so both false and null count as a cancel and
            // leave the list unchanged.
            if (fileDialog.ShowDialog(Window.GetWindow(this)) != true)
            {
                return;
            }

            // New files are appended after any already listed, so images from earlier browses keep
            // their slots.
            foreach (string fileName in fileDialog.FileNames)
            {
                // Images take the slots in order; once the slots run out, the rest go to the last one.
                int slot = Math.Min(DialogContext.ImportImages.Count, DialogContext.ViewSetItemNames.Count - 1);
                // With 3 slots and 1 image already listed, four new files get slots 1, 2, 2 and 2.
                // With no slots, the index is -1 and the slot name is left null.
                DialogContext.ImportImages.Add(new ImageItem
                {
                    Path = fileName,
                    CreationTime = File.GetCreationTime(fileName),
                    NumberViewSetItem = slot >= 0 ? DialogContext.ViewSetItemNames[slot] : null
                });
            }

            // The logged count is the whole list, including images from earlier browses.
            _studyPluginContext.Log(PluginLogLevel.Info, string.Format("{0} images selected", DialogContext.ImportImages.Count));
        }

        private void btnClearClick(object sender, RoutedEventArgs e)
        {
            ClearAllElements();
        }
    }
}
