/*
 * Options page for the rename widget that turns three date-format check boxes into a
 * RenameOptionsSet. The boxes are tested in order extra-short, short, long, and the first checked
 * one sets the format. If none is checked, Format keeps its NoRename default.
 */
using System.Windows;
using EvteniaCustomControls;

namespace Zenveren.OptionsPages
{
    /// <summary>
    /// Interaction logic for RenameOptionsPage.xaml
    /// </summary>
    public partial class RenameOptionsPage : OptionsPage
    {
        public RenameOptionsPage() : base() { InitializeComponent(); }

        public RenameOptionsPage(Window holder) : base(holder) { InitializeComponent(); }

        protected override OptionsSet CollectData(ref bool cancel)
        {
            var op = new RenameOptionsSet();

            // IsChecked is a nullable bool, so null counts as unchecked.
            if (exShort_date.IsChecked != null && (bool)exShort_date.IsChecked)
                op.Format = RenameFormat.CodeExtraShort;
            else
                if (short_date.IsChecked != null && (bool)short_date.IsChecked)
                    op.Format = RenameFormat.CodeShort;
                else
                    if (long_date.IsChecked != null && (bool)long_date.IsChecked)
                        op.Format = RenameFormat.Default;

            return op;
        }
    }

    public class RenameOptionsSet : OptionsSet
    {
        /// <summary>
        /// Default kept when no format box is checked.
        /// </summary>
        public RenameFormat Format = RenameFormat.NoRename;
    }

}
