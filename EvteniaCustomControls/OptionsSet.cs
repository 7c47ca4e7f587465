using System;

namespace EvteniaCustomControls
{
    /// <summary>
    /// What an options page hands back when it closes.
    /// </summary>
    public class OptionsSet : EventArgs
    {
        /// <summary>
        /// True when the user cancelled.
        /// </summary>
        public bool Cancel;
    }
}
