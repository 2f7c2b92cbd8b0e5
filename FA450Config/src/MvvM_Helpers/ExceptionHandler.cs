using System;
using System.Windows;

namespace MvvM_Helpers
{
    /// <summary>
    /// Reports a caught exception to the user.
    /// </summary>
    public static class ExceptionHandler
    {
        /// <summary>
        /// Shows the exception's message, and that of its inner exception, in an error box.
        /// </summary>
        public static void Handle(Exception exception)
        {
            string text = exception.Message;
            if (exception.InnerException != null)
            {
                text += "\n" + exception.InnerException.Message;
            }
            MessageBox.Show(text, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
