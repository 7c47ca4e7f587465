using System;
using System.Windows;
using spControls.Windows;

namespace spControls.Functions
{
    /// <summary>
    /// Shows errors in a message box.
    /// </summary>
    public static class spExceptionHandler
    {
        /// <summary>
        /// From now on an unhandled exception is shown; one on the window's thread is marked
        /// handled, so the program goes on.
        /// </summary>
        public static void Activate()
        {
            Application.Current.DispatcherUnhandledException += (sender, e) =>
            {
                Show(e.Exception);
                e.Handled = true;
            };
            AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
                Application.Current.Dispatcher.Invoke(new Action(() => Show((Exception)e.ExceptionObject)));
        }

        /// <summary>
        /// Shows the exception's message; call it on the window's thread.
        /// </summary>
        public static void Show(Exception exception)
        {
            spMessageBox.Show(exception.Message, "Ошибка", spMessageBox.Icon.Error, new[] { "OK" }, Application.Current.MainWindow);
        }
    }
}
