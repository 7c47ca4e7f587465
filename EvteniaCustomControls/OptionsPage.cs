using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Forms = System.Windows.Forms;

namespace EvteniaCustomControls
{
    /// <summary>
    /// The base of an options page: the derived page's content with OK and Cancel buttons below.
    /// OK raises OptionsSetDone with the collected set, Cancel with a cancelled one.
    /// </summary>
    public abstract class OptionsPage : UserControl
    {
        private readonly Window _holder;

        public event EventHandler<OptionsSet> OptionsSetDone;

        protected OptionsPage()
        {
            var buttons = new FrameworkElementFactory(typeof(StackPanel));
            buttons.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            buttons.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Right);
            buttons.SetValue(DockPanel.DockProperty, Dock.Bottom);
            buttons.AppendChild(CreateButton("OK", OkClick));
            buttons.AppendChild(CreateButton("Отмена", CancelClick));

            var layout = new FrameworkElementFactory(typeof(DockPanel));
            layout.AppendChild(buttons);
            layout.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            Template = new ControlTemplate(typeof(OptionsPage)) { VisualTree = layout };
        }

        /// <param name="holder">The window that shows the page, owner of its dialogs.</param>
        protected OptionsPage(Window holder) : this()
        {
            _holder = holder;
        }

        /// <summary>
        /// The page's options; setting cancel keeps the page open.
        /// </summary>
        protected abstract OptionsSet CollectData(ref bool cancel);

        /// <summary>
        /// A folder picker that starts at startPath; returns the folder chosen, or "" when
        /// cancelled.
        /// </summary>
        protected string GetPath(string startPath)
        {
            using (var dialog = new Forms.FolderBrowserDialog { SelectedPath = startPath })
            {
                var owner = new Forms.NativeWindow();
                if (_holder != null)
                    owner.AssignHandle(new WindowInteropHelper(_holder).Handle);
                try
                {
                    return dialog.ShowDialog(owner) == Forms.DialogResult.OK ? dialog.SelectedPath : "";
                }
                finally
                {
                    owner.ReleaseHandle();
                }
            }
        }

        private static FrameworkElementFactory CreateButton(string caption, RoutedEventHandler click)
        {
            var button = new FrameworkElementFactory(typeof(Button));
            button.SetValue(ContentProperty, caption);
            button.SetValue(MinWidthProperty, 75.0);
            button.SetValue(MarginProperty, new Thickness(4));
            button.AddHandler(Button.ClickEvent, click);
            return button;
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            bool cancel = false;
            OptionsSet optionsSet = CollectData(ref cancel);
            if (!cancel)
                Done(optionsSet);
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            Done(new OptionsSet { Cancel = true });
        }

        /// <summary>
        /// The page is disabled once done, so a second click starts no second run.
        /// </summary>
        private void Done(OptionsSet optionsSet)
        {
            IsEnabled = false;
            OptionsSetDone?.Invoke(this, optionsSet);
        }
    }
}
