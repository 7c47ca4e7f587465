/*
 * Shows a window with the version text built from the first two entries of spAssembly.Version,
 * such as 2 and 5 giving "2.5". A left click anywhere on it closes the window, and the hyperlink
 * opens its target address.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;
using spControls.Functions;

namespace Zenveren
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : Window
    {
        public About()
        {
            InitializeComponent();

            versionText.Text = spAssembly.Version[0] + "." + spAssembly.Version[1];

        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // The hyperlink's target address is opened through Process.Start.
            Process.Start(exifToolLink.NavigateUri.AbsoluteUri);
        }
    }
}
