/*
 * Tests the photo jobs end to end on real copies of photo.jpg, with ImageFunctions' shared
 * ExifTool daemon writing and reading capture dates. xUnit makes a new instance for each test, so
 * the constructor starts the daemon and makes a fresh temporary folder, and Dispose stops the
 * daemon and deletes the folder with everything in it. Results are compared as maps of old path to
 * new path after Normalize, then checked on disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Zenveren.Tests
{
    /// <summary>
    /// The jobs as MainWindow calls them, on copies of photo.jpg, through ExifTool (PATH finds
    /// stubs/exiftool.exe here).
    /// </summary>
    public class ImageFunctionsTests : IDisposable
    {
        /// <summary>
        /// The capture date written into most test photos; the expected names and folders below
        /// follow from it.
        /// </summary>
        private static readonly DateTime Taken = new DateTime(2014, 3, 5, 10, 20, 30);
        /// <summary>
        /// A random name under the temp folder, so tests do not see each other's files.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public ImageFunctionsTests()
        {
            Directory.CreateDirectory(_folder);
            ImageFunctions.Start();
        }

        public void Dispose()
        {
            ImageFunctions.Stop();
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// A copy of photo.jpg in the test's folder, with the capture date when one is given, and
        /// an .xmp companion with the same date when asked.
        /// </summary>
        private string NewPhoto(string name, DateTime? taken, bool withXmp = false)
        {
            string file = Path.Combine(_folder, name + ".jpg");
            // photo.jpg is read from the working directory; the tests that pass no date expect the
            // copy to have none.
            File.Copy("photo.jpg", file);
            if (taken != null)
                ImageFunctions.ExifToolsDaemon.SetDateTaken(file, taken.Value);
            if (withXmp)
                ImageFunctions.ExifToolsDaemon.SetDateTaken(Path.ChangeExtension(file, ".xmp"), taken.Value);
            return file;
        }

        private string InFolder(string relativePath)
        {
            return Path.GetFullPath(Path.Combine(_folder, relativePath));
        }

        /// <summary>
        /// The map with its paths as full paths of this machine, whatever separators the code
        /// joined them with.
        /// </summary>
        private static Dictionary<string, string> Normalize(Dictionary<string, string> map)
        {
            // Both sides pass through GetFullPath, so a path joined with other separators still
            // compares equal.
            return map.ToDictionary(pair => Path.GetFullPath(pair.Key), pair => Path.GetFullPath(pair.Value));
        }

        [Theory]
        [InlineData(SortFormat.Default, "05")]
        [InlineData(SortFormat.ByDateFullTree, "05.03.2014")]
        public void SortFileMovesPhotoAndCompanionIntoDateTree(SortFormat format, string dayFolder)
        {
            string file = NewPhoto("IMG_1", Taken, true);

            var moves = ImageFunctions.SortFile(file, Path.Combine(_folder, "sorted"), format, RenameFormat.NoRename, new[] { ".xmp" });

            // The month folder pairs the year with the month number and its Russian name, as in
            // spConstants.Months; the day folder is the InlineData value.
            string target = Path.Combine("sorted", "2014 - 03.Март", dayFolder, "IMG_1");
            Assert.Equal(new Dictionary<string, string>
            {
                { InFolder("IMG_1.jpg"), InFolder(target + ".jpg") },
                { InFolder("IMG_1.xmp"), InFolder(target + ".xmp") }
            }, Normalize(moves));
            // The moves must also have happened on disk, not only be reported.
            Assert.True(File.Exists(InFolder(target + ".jpg")));
            Assert.True(File.Exists(InFolder(target + ".xmp")));
        }

        [Fact]
        public void SendToArchiveMovesOnlyTheListedFormats()
        {
            string file = NewPhoto("IMG_1", Taken, true);

            // Neither list holds .jpg: the test expects only the .xmp to move and the photo to
            // stay where it is.
            var moves = ImageFunctions.SendToArchive(file, Path.Combine(_folder, "archive"), SortFormat.Default, new[] { ".nef", ".xmp" }, new[] { ".xmp" });

            string target = InFolder(Path.Combine("archive", "2014 - 03.Март", "05", "IMG_1.xmp"));
            Assert.Equal(new Dictionary<string, string> { { InFolder("IMG_1.xmp"), target } }, Normalize(moves));
            Assert.True(File.Exists(target));
            Assert.True(File.Exists(file));
        }

        [Fact]
        public void SetDateAddsAndSubtractsOnPhotoAndCompanion()
        {
            string file = NewPhoto("IMG_1", Taken, true);
            var shift = new ImageFunctions.UnsafeDate(1, 2, 3, 4, 5);

            ImageFunctions.SetDate(file, DateSetType.Add, shift, new[] { ".xmp" });

            // Each field of Taken raised by the matching argument of shift: 2014+1, March+2, 5+3,
            // 10+4 hours, 20+5 minutes; the seconds stay 30.
            DateTime added = new DateTime(2015, 5, 8, 14, 25, 30);
            Assert.Equal(added, ImageFunctions.ExifToolsDaemon.GetDateTaken(file));
            Assert.Equal(added, ImageFunctions.ExifToolsDaemon.GetDateTaken(Path.ChangeExtension(file, ".xmp")));

            // Subtracting the same shift must give Taken back on both files.
            ImageFunctions.SetDate(file, DateSetType.Sub, shift, new[] { ".xmp" });

            Assert.Equal(Taken, ImageFunctions.ExifToolsDaemon.GetDateTaken(file));
            Assert.Equal(Taken, ImageFunctions.ExifToolsDaemon.GetDateTaken(Path.ChangeExtension(file, ".xmp")));
        }

        [Fact]
        public void SetDateSetsTheDateAndAZeroShiftChangesNothing()
        {
            string file = NewPhoto("IMG_1", Taken);
            byte[] before = File.ReadAllBytes(file);

            ImageFunctions.SetDate(file, DateSetType.Add, new ImageFunctions.UnsafeDate(), new string[0]);
            // A zero shift must leave the file byte for byte as it was, so it is not rewritten at
            // all.
            Assert.Equal(before, File.ReadAllBytes(file));

            // Set with null companions; the check below drops the seconds, so any seconds value
            // passes.
            ImageFunctions.SetDate(file, DateSetType.Set, new ImageFunctions.UnsafeDate(2020, 12, 31, 23, 59), null);
            DateTime set = ImageFunctions.ExifToolsDaemon.GetDateTaken(file);
            Assert.Equal(new DateTime(2020, 12, 31, 23, 59, 0), set.AddSeconds(-set.Second));
        }

        [Fact]
        public void RenameImageNamesPhotoAndCompanionByDate()
        {
            string file = NewPhoto("IMG_1", Taken, true);

            var moves = ImageFunctions.RenameImage(file, RenameFormat.CodeLong, new[] { ".xmp" });

            Assert.Equal(new Dictionary<string, string>
            {
                { InFolder("IMG_1.jpg"), InFolder("SPM_205.37230.jpg") },
                { InFolder("IMG_1.xmp"), InFolder("SPM_205.37230.xmp") }
            }, Normalize(moves));
            Assert.True(File.Exists(InFolder("SPM_205.37230.jpg")));
            Assert.True(File.Exists(InFolder("SPM_205.37230.xmp")));
        }

        [Fact]
        public void RenameImageGoesThroughTheCompanionWhenOnlyItHasADate()
        {
            string file = NewPhoto("IMG_1", null);
            ImageFunctions.ExifToolsDaemon.SetDateTaken(InFolder("IMG_1.xmp"), Taken);

            var moves = ImageFunctions.RenameImage(file, RenameFormat.CodeLong, new[] { ".xmp" });

            // Only the .xmp has a date, yet the test expects both files renamed by it.
            Assert.Equal(new Dictionary<string, string>
            {
                { InFolder("IMG_1.xmp"), InFolder("SPM_205.37230.xmp") },
                { InFolder("IMG_1.jpg"), InFolder("SPM_205.37230.jpg") }
            }, Normalize(moves));
        }

        [Fact]
        public void RenameImageRetriesWhenTheResolverShiftsTheDate()
        {
            // Takes the name that the photo's date leads to, so the first rename attempt collides.
            File.Copy("photo.jpg", InFolder("SPM_205.37230.jpg"));
            string file = NewPhoto("IMG_1", Taken);
            // Adds one second to its file's date and asks for another try; the expected name's
            // last digits rise from 37230 to 37231.
            ImageFunctions.RenameProblemResolver resolver = (problemFile, format) =>
            {
                ImageFunctions.ExifToolsDaemon.SetDateTaken(problemFile, ImageFunctions.ExifToolsDaemon.GetDateTaken(problemFile).AddSeconds(1));
                return true;
            };

            var moves = ImageFunctions.RenameImage(file, RenameFormat.CodeLong, new string[0], resolver);

            Assert.Equal(new Dictionary<string, string> { { InFolder("IMG_1.jpg"), InFolder("SPM_205.37231.jpg") } }, Normalize(moves));
        }

        [Theory]
        [InlineData(RenameFormat.CodeLong, "SPM_205.37230")]
        [InlineData(RenameFormat.CodeShort, "SPM_37230")]
        [InlineData(RenameFormat.CodeExtraShort, "SPM_7230")]
        public void GetNewFileNameCountsTheMinute(RenameFormat format, string expected)
        {
            Assert.Equal(expected, ImageFunctions.GetNewFileName("IMG_1.jpg", format, Taken));
        }

        [Fact]
        public void PhotoWithoutExifIsNeitherRenamedNorSorted()
        {
            string file = NewPhoto("IMG_1", null);

            Assert.Null(ImageFunctions.RenameImage(file, RenameFormat.CodeLong, new string[0]));
            Assert.Null(ImageFunctions.SortFile(file, Path.Combine(_folder, "sorted"), SortFormat.Default, RenameFormat.NoRename, new string[0]));
            // GetFileSystemEntries lists folders too, so this also shows that no sorted folder was
            // made and nothing was renamed.
            Assert.Equal(new[] { file }, Directory.GetFileSystemEntries(_folder));
        }
    }
}
