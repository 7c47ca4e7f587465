/*
 * Builds a ToArchiveOptionsSet from the archive folder, a sort format and the extensions picked
 * from MainWindow.Settings.SendToArchive. Init shows the saved archive path and adds one
 * pre-checked CheckBox for each configured extension. CollectData reads back only the checked
 * boxes, stores the archive path in the settings and saves them. The folder button replaces the
 * path only when the picker returns a non-empty string.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using EvteniaCustomControls;
using Zenveren.Properties;

namespace Zenveren.OptionsPages
{
    /// <summary>
    /// Логика взаимодействия для ToArchiveOptionsPage.xaml
    /// </summary>
    public partial class ToArchiveOptionsPage : OptionsPage
    {
        string _archivePathString=MainWindow.Settings.LastSortArchiveSavePath;

        public ToArchiveOptionsPage():base()
        {
            InitializeComponent();
            Init();
        }

        public ToArchiveOptionsPage(Window holder):base(holder)
        {
            InitializeComponent();
            Init();
        }

        /// <summary>
        /// Both constructors call this after InitializeComponent, because archivePath and
        /// extentions exist only after that call.
        /// </summary>
        private void Init()
        {
            archivePath.Text = _archivePathString;
            foreach (var item in MainWindow.Settings.SendToArchive)
                extentions.Items.Add(new CheckBox() {Content=item,IsChecked=true });
        }

        protected override OptionsSet CollectData(ref bool cancel)
        {
            // The query casts every item to CheckBox, which works because Init adds nothing else,
            // and returns each checked box's Content as a string. If all boxes are unchecked, the
            // result is an empty array.
            var result = new ToArchiveOptionsSet()
            {
                ArchivePath = _archivePathString,
                Extentions = (from CheckBox ch in extentions.Items
                             where ch.IsChecked!=null && (bool)ch.IsChecked
                             select (string)ch.Content).ToArray()
            };

            // If both options are checked, ByDateFullTree wins. If neither is checked, SortFormat
            // keeps its default value.
            if (byDateTree.IsChecked != null && (bool)byDateTree.IsChecked)
                result.SortFormat = SortFormat.Default;
            if (byDateTreeFull.IsChecked != null && (bool)byDateTreeFull.IsChecked)
                result.SortFormat = SortFormat.ByDateFullTree;

            MainWindow.Settings.LastSortArchiveSavePath = result.ArchivePath;
            MainWindow.Settings.Save();

            return result;
        }

        private void ChangeArchiveFolderClick(object sender, RoutedEventArgs e)
        {
            // This page starts the picker from an empty path rather than from the last saved
            // archive path.
            string targetPath = GetPath("");
            if (targetPath != "")
                archivePath.Text = _archivePathString = targetPath;
     
        }
    }

    public class ToArchiveOptionsSet : OptionsSet
    {
        public string[] Extentions;
        public SortFormat SortFormat;
        public string ArchivePath = "";
    }
}
