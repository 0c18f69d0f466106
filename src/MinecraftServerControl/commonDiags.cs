/*
 * Wraps MessageBox.Show so that error and information notices share one call shape, with an OK
 * button and a matching icon.
 */
using System.Windows;

namespace commonDiags
{
    static class commonDiags
    {
        public static void errorMessage(string message, string title)
        {
            MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public static void infoMessage(string message, string title)
        {
            MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
