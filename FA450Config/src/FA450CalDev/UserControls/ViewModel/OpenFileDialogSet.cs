namespace FA450CalDev.UserControls.ViewModel
{
    /// <summary>
    /// Settings of the file dialog of OpenFileDialogVM, sent with the "OpenFileDialogSet" message.
    /// </summary>
    public class OpenFileDialogSet
    {
        public OpenFileDialogSet(string title, string filter, string oldFilePath)
        {
            Title = title;
            Filter = filter;
            OldFilePath = oldFilePath;
        }

        public string Title { get; }

        /// <summary>
        /// File type filter of the dialog, e.g. "Firmware (*.bin)|*.bin".
        /// </summary>
        public string Filter { get; }

        /// <summary>
        /// The file picked last time, or null: the dialog starts in its folder, and the file is
        /// selected at once when it still exists.
        /// </summary>
        public string OldFilePath { get; }
    }
}
