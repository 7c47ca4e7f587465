using System.Windows;

namespace spControls.Windows
{
    /// <summary>
    /// The base of the program's main window.
    /// </summary>
    public class spAeroWindow : Window
    {
    }
}
