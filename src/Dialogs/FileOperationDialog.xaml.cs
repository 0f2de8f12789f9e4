using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using Branevan.Extensions;
using Branevan.Localization;
using Branevan.Managers;

namespace Branevan.Dialogs
{
    /// <summary>
    /// Shows the progress of a copy, move or delete while a worker thread carries it out.
    /// </summary>
    public partial class FileOperationDialog : Window
    {
        private static readonly Dictionary<FileOperationMode, string> Titles = new Dictionary<FileOperationMode, string>
        {
            { FileOperationMode.COPY, LocalMessages.CopyingItems },
            { FileOperationMode.MOVE, LocalMessages.MovingItems },
            { FileOperationMode.DELETE, LocalMessages.DeletingItems }
        };

        private readonly FileOperation operation;
        private bool finished;

        private FileOperationDialog(FileOperation operation)
        {
            InitializeComponent();
            MessageDialog.SetOwner(this);

            this.operation = operation;
            Title = _title.Text = this.FindString(Titles[operation.Mode]).FormatWith(operation.Paths.Length);
            Progress.Maximum = operation.Paths.Length;

            // The window stays until the worker is done.
            Closing += (s, e) => e.Cancel = !finished;
        }

        /// <summary>
        /// Copies or moves the paths into the destination (a taken name gets a free one), or
        /// deletes them; then redraws the gallery.
        /// </summary>
        public static void HandleOperation(FileOperation operation)
        {
            new FileOperationDialog(operation).ShowDialog();

            Global.MainWindow.ForceRedraw = true;
            Global.MainWindow.RedrawPhotosGrid();
        }

        private void window_ContentRendered(object sender, EventArgs e)
        {
            new Thread(() =>
            {
                List<Exception> errors = FileManager.Instance.Execute(operation,
                    done => Dispatcher.Invoke(new Action(() => Progress.Value = done)));

                if (operation.Mode != FileOperationMode.DELETE)
                    Managers.EventManager.Instance.Paste(operation.Paths.Length);

                Dispatcher.Invoke(new Action(() =>
                {
                    // The first failure is shown; the other paths were carried out.
                    if (errors.Count > 0)
                        MessageDialog.ShowError(this.FindString(LocalMessages.Error), errors[0].Message);
                    finished = true;
                    Close();
                }));
            }) { IsBackground = true }.Start();
        }
    }
}
