/*
 * Builds a modal window in code: a row of buttons with the caller's captions docked at the bottom,
 * an icon glyph on the left and the wrapped text filling the rest. A button's click records its
 * index and closes the window, and Show returns that index once ShowDialog ends.
 */
using System.Windows;
using System.Windows.Controls;

namespace spControls.Windows
{
    /// <summary>
    /// A modal message box with buttons of the caller's own captions.
    /// </summary>
    public static class spMessageBox
    {
        public enum Icon
        {
            Warning,
            Error
        }

        /// <summary>
        /// Shows text over owner and returns the index of the button clicked, or -1 when the box
        /// was closed without one.
        /// </summary>
        public static int Show(string text, string caption, Icon icon, string[] buttons, Window owner)
        {
            // Stays -1 when the window is closed by its title bar, or when buttons is empty and so
            // no button is added.
            int result = -1;
            var box = new Window
            {
                Title = caption,
                Owner = owner,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = owner == null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner
            };

            var buttonsPanel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            for (int i = 0; i < buttons.Length; i++)
            {
                // A copy per pass: the lambda would otherwise capture the one shared loop variable
                // and every button would report buttons.Length.
                int index = i;
                var button = new Button { Content = buttons[i], MinWidth = 75, Margin = new Thickness(4) };
                button.Click += (sender, e) =>
                {
                    result = index;
                    box.Close();
                };
                buttonsPanel.Children.Add(button);
            }

            // Any icon other than Warning shows the error glyph.
            var iconText = new TextBlock { Text = icon == Icon.Warning ? "⚠" : "⛔", FontSize = 32, Margin = new Thickness(8) };
            var message = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, MaxWidth = 400, Margin = new Thickness(8), VerticalAlignment = VerticalAlignment.Center };
            DockPanel.SetDock(buttonsPanel, Dock.Bottom);
            DockPanel.SetDock(iconText, Dock.Left);
            var body = new DockPanel();
            // Order matters: the bottom row is added first so it spans the full width, and the
            // message is added last so the DockPanel lets it fill the space left.
            body.Children.Add(buttonsPanel);
            body.Children.Add(iconText);
            body.Children.Add(message);
            box.Content = body;

            box.ShowDialog();
            return result;
        }
    }
}
