using System.Reflection;

namespace spControls.Functions
{
    public static class spAssembly
    {
        /// <summary>
        /// The running program's version: major, minor, build, revision.
        /// </summary>
        public static int[] Version
        {
            get
            {
                System.Version version = Assembly.GetEntryAssembly().GetName().Version;
                return new[] { version.Major, version.Minor, version.Build, version.Revision };
            }
        }
    }
}
