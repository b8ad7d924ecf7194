/*
 * Keeps an ordered list of image file paths in ImageList and writes them to a PDF. Adding appends
 * the picked files, removing deletes the selected entry, and creating passes the list in its
 * displayed order to ImagePdfWriter.Create. Any error from that call is shown in a message box.
 */
using System;
using System.Linq;
using System.Windows;
using Microsoft.Win32;

namespace PDFKitProWpf
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void AddImages_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog
            {
                Multiselect = true,
                Filter = "Images|*.jpg;*.jpeg;*.png;*.bmp;*.gif;*.tif;*.tiff"
            };
            if (dialog.ShowDialog(this) == true)
            {
                // Paths are appended with no duplicate check, so a file picked twice becomes two
                // entries.
                foreach (string path in dialog.FileNames)
                    ImageList.Items.Add(path);
            }
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, so the click then does nothing.
            if (ImageList.SelectedIndex >= 0)
                ImageList.Items.RemoveAt(ImageList.SelectedIndex);
        }

        private void CreatePdf_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new SaveFileDialog { Filter = "PDF|*.pdf", DefaultExt = ".pdf" };
            // ShowDialog returns a nullable bool, and a cancelled dialog gives false, so nothing
            // is written.
            if (dialog.ShowDialog(this) != true)
                return;
            try
            {
                ImagePdfWriter.Create(ImageList.Items.Cast<string>().ToList(), dialog.FileName);
                MessageBox.Show(this, "Saved " + dialog.FileName, Title);
            }
            catch (Exception ex)
            {
                // Every exception from Create ends here as an error box and is not rethrown.
                MessageBox.Show(this, ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
