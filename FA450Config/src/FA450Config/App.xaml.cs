using System.Windows;
using MvvmFoundation.Wpf;

namespace FA450Config
{
    /// <summary>
    /// The program: starts the main window (StartupUri) and holds the one messenger through which
    /// the windows and view models talk.
    /// </summary>
    public partial class App : Application
    {
        private static readonly Messenger _messenger = new Messenger();

        /// <summary>
        /// The messenger shared by the whole program.
        /// </summary>
        public static Messenger Messenger
        {
            get { return _messenger; }
        }
    }
}
