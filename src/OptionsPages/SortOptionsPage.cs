/*
 * Builds a SortOptionsSet from the chosen sort format and destination folder. The destination
 * starts as the saved LastSortSavePath and can be replaced with the folder button. CollectData
 * writes it back to the settings and saves them each time it runs.
 */
using System.Windows;
using System.Windows.Controls;
using EvteniaCustomControls;
using Zenveren.Properties;

namespace Zenveren.OptionsPages
{
    /// <summary>
    /// Логика взаимодействия для SortOptionsPage.xaml
    /// </summary>
    public partial class SortOptionsPage : OptionsPage
    {
        /// <summary>
        /// This field initializer runs before either constructor body, so both constructors show
        /// the saved path.
        /// </summary>
        string _destination = MainWindow.Settings.LastSortSavePath;

        public SortOptionsPage() : base()
        {
            InitializeComponent();
            desFolder.Text = _destination;
        }

        public SortOptionsPage(Window holder) : base(holder)
        {
            InitializeComponent();
            desFolder.Text = _destination;
         }

     
        protected override OptionsSet CollectData(ref bool cancel)
        {
            var result = new SortOptionsSet();

            // If both options are checked, the later assignment wins. If neither is checked,
            // Format keeps its default value.
            if (byDateTree.IsChecked != null && (bool)byDateTree.IsChecked)
                result.Format = SortFormat.Default;
            if (byDateTreeFull.IsChecked != null && (bool)byDateTreeFull.IsChecked)
                result.Format = SortFormat.ByDateFullTree;

            result.Destination = _destination;

            // The path is saved here so that the next page starts with the same destination.
            MainWindow.Settings.LastSortSavePath = result.Destination;
            MainWindow.Settings.Save();

            return result;
        }

        private void ChangeDesFolderClick(object sender, RoutedEventArgs e)
        {
            string targetPath = GetPath(MainWindow.Settings.LastSortSavePath);
            // An empty string counts as no choice and leaves the current destination unchanged.
            if (targetPath != "")
                desFolder.Text = _destination = targetPath;
        }
    }

    public class SortOptionsSet:OptionsSet
    {
        public SortFormat Format;
        public string Destination = "";
    }
}
