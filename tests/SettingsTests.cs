/*
 * Checks that Settings remembers the path it was first saved to: Load on a missing file gives
 * null, and a later Save with no path must update that same file.
 */
using System.IO;
using Xunit;

namespace Zenveren.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void FirstStartWritesDefaultsAndLaterSavesGoBackThere()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            try
            {
                Assert.Null(Settings.Load(path));

                var settings = new Settings();
                settings.Save(path);
                settings.LastSortSavePath = "sorted";
                settings.Save();

                Assert.Equal("sorted", Settings.Load(path).LastSortSavePath);
            }
            finally
            {
                // File.Delete does nothing when the file was never written.
                File.Delete(path);
            }
        }
    }
}
