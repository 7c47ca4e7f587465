using System.Windows.Controls;

namespace spControls.Controls
{
    /// <summary>
    /// A text box for a whole number.
    /// </summary>
    public class spTextBox : TextBox
    {
        /// <summary>
        /// True while the text is not a whole number, an empty text included.
        /// </summary>
        public bool ValidationFaled
        {
            get
            {
                int value;
                return !int.TryParse(Text, out value);
            }
        }
    }
}
