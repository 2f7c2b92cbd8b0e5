using MvvmFoundation.Wpf;
using System.Reflection;

namespace FA450Config.ViewModel
{
    public class AboutVM : ObservableObject
    {
        #region Fields

        string _appDeveloper;

        string _AppName;
        string _AppCompany;
        string _AppCopyright;
        string _CompanyWebsite;
        RelayCommand _CmdWebsite;

        #endregion

        public AboutVM()
        {
            // Values are copied here, so later changes to Branding are not picked up, and no
            // property raises change notifications.
            Settings.Branding branding = Settings.Branding.Instance;
            //Get Developer Name 
            _appDeveloper = branding.Developer;


            _CompanyWebsite = branding.CompanyWebsite;
            _AppName = branding.AppHeader;
            _AppCompany = branding.Company;
            _AppCopyright = branding.Copyright;
        }

        #region Properties

        public string AppDeveloper
        {
            get
            {
                return _appDeveloper;
            }
        }
        public string AppName
        {
            get
            {
                return _AppName;
            }
        }
        public string AppVersion
        {
            get
            {
                return "Version " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }
        public string AppCompany
        {
            get
            {
                return _AppCompany;
            }
        }
        public string AppCopyright
        {
            get
            {
                return _AppCopyright;
            }
        }
        public string CompanyWebsite
        {
            get
            {
                return _CompanyWebsite;
            }
            set
            {
                // Changes what CmdWebsite opens, but bound views are not notified.
                _CompanyWebsite = value;
            }
        }
        public RelayCommand CmdWebsite
        {
            get
            {
                // Built once and reused, so every binding gets the same instance.
                if (_CmdWebsite == null)
                    _CmdWebsite = new RelayCommand(() => ShowWebsite());

                return _CmdWebsite;
            }
        }
        #endregion

        #region Private Methods

        void ShowWebsite()
        {
            // Any exception from Process.Start is swallowed, so a bad address leaves the click
            // with no effect.
            try
            {
                System.Diagnostics.Process.Start(_CompanyWebsite);
            }
            catch
            {

            }
        }
        #endregion

    }
}
