using System;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using FA450_ModBusLib;
using FA450CalDev.UserControls.ViewModel;
using MvvmFoundation.Wpf;

namespace FA450Config.ViewModel
{
    /// <summary>
    /// What the firmware and the language update share: the file comes from the window's
    /// OpenFileDialogVM ("OpenFileDialogSet", "FilePathSelected", "OpenFileDialogEnable"), its
    /// header is shown, the update runs on a worker whose progress and result reach the UI thread,
    /// and closing the window sends "ReturnUpdate" to the main view model.
    /// </summary>
    public abstract class UpdateVM<T> : ObservableObject where T : SensorUpdate
    {
        /// <summary>
        /// The updater the update runs on.
        /// </summary>
        protected readonly T Updater;

        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
        private string _filePath;
        private string _header = "";
        private string _status = "Select a file.";
        private int _progress;
        private bool _isIdle = true;
        private bool _isClosed;
        private bool _succeeded;
        private Exception _error;
        private RelayCommand _StartCommand;

        protected UpdateVM(T updater, string title, string filter, string oldFilePath)
        {
            Updater = updater;
            Updater.ReportUpdateProgress += UpdateProgress;
            Updater.ReportUpdateException += UpdateException;
            Updater.ReportUpdateResult += UpdateResult;
            App.Messenger.Register<string>("FilePathSelected", FilePathSelected);
            // The file picker exists already (the window built it); it may answer at once with the
            // old file.
            App.Messenger.NotifyColleagues("OpenFileDialogSet", new OpenFileDialogSet(title, filter, oldFilePath));
        }

        /// <summary>
        /// The header of the selected file.
        /// </summary>
        public string Header
        {
            get { return _header; }
            private set
            {
                _header = value;
                RaisePropertyChanged("Header");
            }
        }

        public string Status
        {
            get { return _status; }
            private set
            {
                _status = value;
                RaisePropertyChanged("Status");
            }
        }

        /// <summary>
        /// Progress of the running update in percent.
        /// </summary>
        public int Progress
        {
            get { return _progress; }
            private set
            {
                _progress = value;
                RaisePropertyChanged("Progress");
            }
        }

        /// <summary>
        /// False while an update runs; the window cannot be closed then.
        /// </summary>
        public bool IsIdle
        {
            get { return _isIdle; }
            private set
            {
                _isIdle = value;
                RaisePropertyChanged("IsIdle");
            }
        }

        public RelayCommand StartCommand
        {
            get
            {
                return _StartCommand ?? (_StartCommand = new RelayCommand(StartUpdate, CanStart));
            }
        }

        /// <summary>
        /// Reads the file's header and returns it as text; throws when the file does not fit.
        /// </summary>
        protected abstract string ReadHeader(string filePath);

        /// <summary>
        /// Runs the update with the file (on the worker).
        /// </summary>
        protected abstract void RunUpdate(string filePath);

        /// <summary>
        /// Called while the window closes: refused while an update runs; else the main view model
        /// is told once that the update window is gone.
        /// </summary>
        public bool TryClose()
        {
            if (!IsIdle)
            {
                return false;
            }
            if (!_isClosed)
            {
                _isClosed = true;
                App.Messenger.NotifyColleagues("ReturnUpdate");
            }
            return true;
        }

        private bool CanStart()
        {
            return IsIdle && _filePath != null;
        }

        private void FilePathSelected(string filePath)
        {
            // A closed window's view model may still be alive until it is collected.
            if (_isClosed)
            {
                return;
            }
            try
            {
                Header = ReadHeader(filePath);
                _filePath = filePath;
                Status = "Ready.";
            }
            catch (Exception exception)
            {
                Header = "";
                _filePath = null;
                Status = exception.Message;
            }
            CommandManager.InvalidateRequerySuggested();
        }

        private void StartUpdate()
        {
            IsIdle = false;
            Progress = 0;
            Status = "Update running...";
            _succeeded = false;
            _error = null;
            App.Messenger.NotifyColleagues("OpenFileDialogEnable", false);
            string filePath = _filePath;
            Task.Factory.StartNew(() => RunUpdate(filePath))
                .ContinueWith(UpdateFinished, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Runs on the UI thread when the worker has ended.
        /// </summary>
        private void UpdateFinished(Task update)
        {
            Exception error = update.Exception != null ? update.Exception.GetBaseException() : _error;
            if (_succeeded)
            {
                Progress = 100;
                Status = "Update finished.";
            }
            else
            {
                Status = "Update failed" + (error == null ? "." : ": " + error.Message);
            }
            IsIdle = true;
            App.Messenger.NotifyColleagues("OpenFileDialogEnable", true);
            CommandManager.InvalidateRequerySuggested();
        }

        private void UpdateProgress(int progress)
        {
            _dispatcher.BeginInvoke(new Action(() => Progress = progress));
        }

        private void UpdateException(Exception exception)
        {
            _error = exception;
        }

        /// <summary>
        /// The last result reported counts (a failed font transfer reports twice).
        /// </summary>
        private void UpdateResult(bool result)
        {
            _succeeded = result;
        }
    }
}
