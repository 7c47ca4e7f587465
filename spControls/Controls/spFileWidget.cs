using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using spControls.Functions;

namespace spControls.Controls
{
    /// <summary>
    /// A drop zone: a drop of files raises WorkBegin, and MakeWork then raises WorkFile for each
    /// photo off the window's thread, and WorkDone at the end.
    /// </summary>
    public class spFileWidget : Border
    {
        private static readonly Brush NormalBrush = Brushes.WhiteSmoke;
        private static readonly Brush LightBrush = Brushes.LightSkyBlue;

        private readonly TextBlock _caption = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            TextAlignment = TextAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        private bool _isAlwaysLightColor;

        public event EventHandler<WorkBeginEventArgs> WorkBegin;
        public event EventHandler<WorkFileEventArgs> WorkFile;
        public event EventHandler WorkDone;

        public spFileWidget()
        {
            Child = _caption;
            Margin = new Thickness(4);
            BorderThickness = new Thickness(1);
            BorderBrush = Brushes.Gray;
            Background = NormalBrush;
        }

        public string Text
        {
            get { return _caption.Text; }
            set { _caption.Text = value; }
        }

        /// <summary>
        /// While true the zone keeps its highlight colour.
        /// </summary>
        public bool IsAlwaysLightColor
        {
            get { return _isAlwaysLightColor; }
            set
            {
                _isAlwaysLightColor = value;
                SetLight(false);
            }
        }

        /// <summary>
        /// Raises WorkFile on a worker thread for each photo of files: paths that share a folder
        /// and a name without extension are one photo, the first of them its FilePath and the
        /// others' extensions its Extra. A handler's error is shown and the run goes on; WorkDone
        /// is raised once at the end.
        /// </summary>
        public void MakeWork(string[] files)
        {
            new Thread(() =>
            {
                foreach (IGrouping<string, string> photo in files.GroupBy(spPath.GetFilePathWithoutExtention, StringComparer.OrdinalIgnoreCase))
                {
                    try
                    {
                        WorkFile?.Invoke(this, new WorkFileEventArgs(photo.First(), photo.Skip(1).Select(Path.GetExtension).ToArray()));
                    }
                    catch (Exception ex)
                    {
                        Dispatcher.Invoke(new Action(() => spExceptionHandler.Show(ex)));
                    }
                }
                WorkDone?.Invoke(this, EventArgs.Empty);
            }) { IsBackground = true }.Start();
        }

        protected override void OnDragEnter(DragEventArgs e)
        {
            base.OnDragEnter(e);
            SetLight(true);
        }

        protected override void OnDragLeave(DragEventArgs e)
        {
            base.OnDragLeave(e);
            SetLight(false);
        }

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            SetLight(false);
            if (AllowDrop && e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Handled = true;
                WorkBegin?.Invoke(this, new WorkBeginEventArgs((string[])e.Data.GetData(DataFormats.FileDrop)));
            }
        }

        private void SetLight(bool isLight)
        {
            Background = isLight || _isAlwaysLightColor ? LightBrush : NormalBrush;
        }

        public class WorkBeginEventArgs : EventArgs
        {
            public WorkBeginEventArgs(string[] files)
            {
                Files = files;
            }

            public string[] Files { get; private set; }
        }

        public class WorkFileEventArgs : EventArgs
        {
            public WorkFileEventArgs(string filePath, string[] extra)
            {
                FilePath = filePath;
                Extra = extra;
            }

            public string FilePath { get; private set; }

            /// <summary>
            /// The extensions of the photo's other files, such as ".xmp"; empty when alone.
            /// </summary>
            public string[] Extra { get; private set; }
        }
    }
}
