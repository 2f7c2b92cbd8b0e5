/*
 * Checks a password typed into a PasswordBox against two fixed strings and, on a match, broadcasts
 * an access level through the application Messenger: 1 under "PwAdvOpt" for full access, 2 for
 * limited access, each followed by "PwClose". A mismatch only sets IsPwCorrect to false, which a
 * view can bind to.
 */
using MvvmFoundation.Wpf;
using System.Windows.Controls;

namespace FA450Config.ViewModel
{
    public class AdvOptVM : ObservableObject
    {
        //Fields

        private bool _IsPwCorrect = true;

        //Properties
        public bool IsPwCorrect
        {
            get
            {
                return _IsPwCorrect;
            }
            set
            {
                _IsPwCorrect = value;
                // Notifies the bound view so its error state follows each attempt.
                RaisePropertyChanged("IsPwCorrect");
            }
        }

        //Constructor
        public AdvOptVM()
        {

        }

        //Relay Commands
        RelayCommand<object> _SetAdvPwCommand;
        public RelayCommand<object> SetAdvPwCommand
        {
            get
            {
                if (_SetAdvPwCommand == null)
                    _SetAdvPwCommand = new RelayCommand<object>((p) => SetAdvPw(p));

                return _SetAdvPwCommand;
            }
        }
        //Private Methods
        void SetAdvPw(object pw)
        {
            // The command parameter must be the PasswordBox itself; another type throws
            // InvalidCastException and null throws NullReferenceException.
            string PasswordToCheck = ((PasswordBox)pw).Password;

            //Full Access - user and customizer
            if (PasswordToCheck == "<FULL_ACCESS_PASSWORD>")
            {
                IsPwCorrect = true;
                // The access level is sent before "PwClose", in that order.
                App.Messenger.NotifyColleagues("PwAdvOpt", 1);
                App.Messenger.NotifyColleagues("PwClose");
            }
            //Limited access - user only
            else if (PasswordToCheck == "<LIMITED_ACCESS_PASSWORD>")
            {
                IsPwCorrect = true;
                App.Messenger.NotifyColleagues("PwAdvOpt", 2);
                App.Messenger.NotifyColleagues("PwClose");
            }
            else
            {
                // No message is sent here, so "PwClose" is not raised and the dialog is not told
                // to close.
                IsPwCorrect = false;
            }
        }

    }
}
