/*
 * Moves, renames and re-dates image files using the date taken that a shared spExifToolsDaemon
 * reports, and carries along companion files that share the image's base name. Start must run
 * before any other member, because every operation except Stop uses the static daemon without a
 * null check. RenameImage and SortFile build a new name from the date through GetNewFileName and
 * move the main file. They then move each existing companion by appending its suffix to the old
 * and new paths without extension, and return a map from old to new full paths. SendToArchive
 * passes matching files through SortFile one at a time, and SetDate writes a shifted or replaced
 * date to an image and its companions.
 */
using System;
using System.Collections.Generic;
using System.IO;

using spControls.Functions;

namespace Zenveren
{
    /// <summary>
    /// Формат де
    /// </summary>
    public enum RenameFormat
    {
        NoRename = -1,
        Default = 0,
        /// <summary>
        /// CodeLong shares the value 0 with Default, so both names select the same case in
        /// GetNewFileName's switch.
        /// </summary>
        CodeLong = 0,
        CodeShort = 1,
        CodeExtraShort = 2
    }

    /// <summary>
    /// Формат сорт
    /// </summary>
    public enum SortFormat
    {
        Default = 0,
        ByDateFullTree = 1,
        /// <summary>
        /// ByDateTree has the same value as Default, so SortFile handles it through the Default
        /// case. BySize and ByTipe reach the default branch and throw.
        /// </summary>
        ByDateTree = 0,
        BySize = 2,
        ByTipe = 3,
    }

    /// <summary>
    /// Add and Sub shift the existing date taken by an UnsafeDate used as an offset. Set replaces
    /// the date with the UnsafeDate's values.
    /// </summary>
    public enum DateSetType
    {
        Add = 0,
        Set = 1,
        Sub = 2
    }

    public static class ImageFunctions
    {
        private static spExifToolsDaemon _exifToolsDaemon;

        public static spExifToolsDaemon ExifToolsDaemon
        {
            get { return _exifToolsDaemon; }
        }

        /// <summary>
        /// Holds raw date parts without validation, so zeros are allowed. For Add and Sub these
        /// parts are amounts to shift by. For Set they go to the DateTime constructor, which throws
        /// unless they form a real calendar date.
        /// </summary>
        public class UnsafeDate
        {
            private int year;
            public int Year { get { return year; } set { year = value; } }

            private int month;
            public int Month { get { return month; } set { month = value; } }

            private int day;
            public int Day { get { return day; } set { day = value; } }

            private int hour;
            public int Hour { get { return hour; } set { hour = value; } }

            private int minute;
            public int Minute { get { return minute; } set { minute = value; } }

            public UnsafeDate(int year = 0, int month = 0, int day = 0, int hour = 0, int minute = 0)
            {
                this.year = year;
                this.month = month;
                this.day = day;
                this.hour = hour;
                this.minute = minute;
            }
        }

        /// <summary>
        /// Creates and starts the daemon that every other method relies on. Calling Start again
        /// replaces the field without stopping the previous instance.
        /// </summary>
        public static void Start()
        {
            _exifToolsDaemon = new spExifToolsDaemon(
                "exiftool.exe",
                false
            );
            _exifToolsDaemon.Start();
        }

        public static void Stop()
        {
            if (_exifToolsDaemon != null)
                _exifToolsDaemon.Stop();
        }


        #region RenameFile
        /// <summary>
        /// Reads the date taken from the file through the daemon, then formats it with the overload
        /// below.
        /// </summary>
        public static string GetNewFileName(string file, RenameFormat format)
        {
            DateTime date = _exifToolsDaemon.GetDateTaken(file);

            return GetNewFileName(file, format, date);
        }

        /// <summary>
        /// Builds a name without extension from the time of day, and for CodeLong also from a day
        /// code. For 2015-06-15 14:30:45, the seconds since midnight are 50400+1800+45=52245, and
        /// the day code is (2015*365+6*30+15)%1000=735670%1000=670. CodeLong gives SPM_670.52245,
        /// CodeShort gives SPM_52245, and CodeExtraShort gives SPM_2245. The day code repeats every
        /// 1000, so different dates can share it. Seconds reach at most 86399, which fits five
        /// digits.
        /// </summary>
        public static string GetNewFileName(string file, RenameFormat format, DateTime date)
        {
            switch (format)
            {
                case RenameFormat.NoRename:
                    return Path.GetFileNameWithoutExtension(file);

                case RenameFormat.CodeLong:
                    return "SPM_"
                        + ((date.Year * 365 + date.Month * 30 + date.Day) % 1000).ToString("000")
                        + "."
                        + (date.Hour * 60 * 60 + date.Minute * 60 + date.Second).ToString("00000");

                case RenameFormat.CodeShort:
                    return "SPM_"
                        + (date.Hour * 60 * 60 + date.Minute * 60 + date.Second).ToString("00000");

                case RenameFormat.CodeExtraShort:
                    return "SPM_"
                        + ((date.Hour * 60 * 60 + date.Minute * 60 + date.Second) % 10000).ToString("0000");
            }

            // Reached for any value outside the four handled cases.
            throw new Exception("Неизвестный формат.");
        }

        /// <summary>
        /// Returns null when HasExif fails or when the target exists and is not resolved. HasExif
        /// receives file and findAlso by reference, so the values used afterwards are whatever it
        /// leaves in them.
        /// </summary>
        public static Dictionary<string, string> RenameImage(string file, RenameFormat format, string[] findAlso = null, RenameProblemResolver problemResolver = null)
        {
            if (!_exifToolsDaemon.HasExif(ref file, ref findAlso))
                return null;


            Dictionary<string, string> rename = new Dictionary<string, string>((findAlso != null) ? findAlso.Length + 1 : 1);

            string newName = GetNewFileName(file, format);
            // The new file keeps the original directory and extension. Only the base name changes.
            string newNameTmp = Path.GetDirectoryName(Path.GetFullPath(file)) + "\\" + newName + Path.GetExtension(file);

            // An existing target is never overwritten. The resolver may change the situation and
            // ask for a retry, whose result is returned; otherwise null is returned.
            if (File.Exists(newNameTmp))
            {
                if ((problemResolver != null) && (problemResolver(file, format)))
                {
                    // A resolver that keeps returning true without clearing the conflict makes
                    // this recursion repeat.
                    return RenameImage(file, format, findAlso, problemResolver);                  
                }
                return null;
            }


            string main = Path.GetFullPath(file);
            File.Move(main, newNameTmp);
            rename.Add(main, newNameTmp);

            if (findAlso != null)
            {
                string filePathWithoutExt = spPath.GetFilePathWithoutExtention(file);
                string newPathWithoutExt = spPath.GetFilePathWithoutExtention(newNameTmp);


                string tmpPath;
                foreach (string findAlsoItem in findAlso)
                {
                    // Each entry is appended directly to the path without extension, so entries
                    // carry their own dot, as in .xmp. Companions that do not exist are skipped
                    // silently.
                    if (File.Exists(tmpPath = filePathWithoutExt + findAlsoItem))
                    {
                        File.Move(tmpPath, newPathWithoutExt + findAlsoItem);
                        rename.Add(tmpPath, newPathWithoutExt + findAlsoItem);
                    }
                }
            }

            return rename;
        }
        #endregion

        #region SortFile
        /// <summary>
        /// Maps a file, a destination root and a rename format to the full target path. The
        /// defaults only matter if the delegate is invoked with fewer arguments.
        /// </summary>
        private delegate string PathFormater(string file = "", string destinationFolder = "", RenameFormat renameFormat = RenameFormat.NoRename);

        /// <summary>
        /// Chooses a path builder for the format, then hands the actual move to SortFileWorker.
        /// Each builder reads the date taken again rather than reusing a date from the caller.
        /// </summary>
        public static Dictionary<string, string> SortFile(string file, string destinationFolder, SortFormat format = SortFormat.Default, RenameFormat renameFormat = RenameFormat.NoRename, string[] findAlsoDuringRename = null)
        {
            PathFormater pathFormater;
            switch (format)
            {
                case SortFormat.Default:
                    pathFormater
                     = delegate(string _file, string _destinationFolder, RenameFormat _renameFormat)
                     {
                         DateTime date = _exifToolsDaemon.GetDateTaken(_file);

                         // For root D:\Photos and 2015-06-15, this gives D:\Photos\2015 -
                         // 06.<Months[5]>\15\ followed by the original file name, or by the coded
                         // name plus the original extension.
                         return _destinationFolder
                             + @"\"
                             + date.Year.ToString("0000") + " - "
                             + date.Month.ToString("00") + "."
                             + spConstants.Months[date.Month - 1] + @"\"
                             + date.Day.ToString("00") + @"\"
                             + ((_renameFormat == RenameFormat.NoRename)
                                    ? Path.GetFileName(_file)
                                        : GetNewFileName(_file, _renameFormat, date)
                                            + Path.GetExtension(_file));
                     };
                    break;
                case SortFormat.ByDateFullTree:
                    pathFormater
                     = delegate(string _file, string _destinationFolder, RenameFormat _renameFormat)
                     {
                         DateTime date = _exifToolsDaemon.GetDateTaken(_file);

                         // Same as the Default layout, except that the day folder is written as
                         // 15.06.2015 instead of 15.
                         return _destinationFolder
                             + @"\"
                             + date.Year.ToString("0000") + " - "
                             + date.Month.ToString("00") + "."
                             + spConstants.Months[date.Month - 1] + @"\"
                             + date.Day.ToString("00") + "."
                             + date.Month.ToString("00") + "."
                             + date.Year.ToString("0000") + @"\"
                             + ((_renameFormat == RenameFormat.NoRename)
                                    ? Path.GetFileName(_file)
                                        : GetNewFileName(_file, _renameFormat, date)
                                            + Path.GetExtension(_file));
                     };
                    break;

                default:
                    throw new Exception("Wtf?? Метод не поддерживается.");
            }
            return SortFileWorker(pathFormater, file, destinationFolder, renameFormat, findAlsoDuringRename);
        }

        private static Dictionary<string, string> SortFileWorker(PathFormater pathFormater, string file, string destinationFolder, RenameFormat renameFormat, string[] findAlsoDuringRename)
        {
            if (!_exifToolsDaemon.HasExif(ref file, ref findAlsoDuringRename))
                return null;

            // Checked after HasExif because HasExif may have changed file.
            if (!File.Exists(file))
                return null;

            Dictionary<string, string> rename = new Dictionary<string, string>((findAlsoDuringRename != null) ? findAlsoDuringRename.Length + 1 : 1);

            string newName = pathFormater(file, destinationFolder, renameFormat);
            string newNameDir = Path.GetDirectoryName(newName);

            // Creates the whole dated folder chain on first use. The ?? "" only matters when the
            // built path has no directory part.
            if (!Directory.Exists(newNameDir ?? ""))
            {
                Directory.CreateDirectory(newNameDir ?? "");
            }

            // File.Move throws if the target already exists, so a duplicate name stops the sort
            // before any companion is moved.
            File.Move(file, newName);
            rename.Add(file, newName);

            if (findAlsoDuringRename != null)
            {
                // Companion paths are derived from the source and target names, so companions
                // follow any rename that the builder applied.
                string filePathWithoutExt = Path.GetDirectoryName(file) + "\\" + Path.GetFileNameWithoutExtension(file);
                string newPathWithoutExt = Path.GetDirectoryName(newName) + "\\" + Path.GetFileNameWithoutExtension(newName);

                string tmpPath;
                foreach (string findAlsoItem in findAlsoDuringRename)
                {
                    if (File.Exists(tmpPath = filePathWithoutExt + findAlsoItem))
                    {
                        File.Move(tmpPath, newPathWithoutExt + findAlsoItem);
                        rename.Add(tmpPath, newPathWithoutExt + findAlsoItem);
                    }
                }
            }

            return rename;
        }
        #endregion

        #region Send to archive
        /// <summary>
        /// Returns null when no formats are given. Otherwise it archives the file itself if its
        /// extension is in formats, then archives each findAlso suffix that is also in formats as a
        /// separate SortFile call with no rename. The comparisons ignore case.
        /// </summary>
        public static Dictionary<string, string> SendToArchive(string file, string archivePath, SortFormat sortFormat = SortFormat.Default, string[] formats = null, string[] findAlso = null)
        {
            if (formats == null)
                return null;

            Dictionary<string, string> rename = new Dictionary<string, string>((findAlso != null) ? findAlso.Length + 1 : 1);


            string fileExt = Path.GetExtension(file);
            if (Array.Exists(formats, ext => String.Compare(ext, fileExt, StringComparison.OrdinalIgnoreCase) == 0))
                rename.AddRange(
                    SortFile(file, archivePath, sortFormat)
                    );

            if (findAlso != null)
            {
                foreach (string alsoExt in findAlso)
                {
                    if (Array.Exists(formats, ext => String.Compare(alsoExt, ext, StringComparison.OrdinalIgnoreCase) == 0))
                    {
                        // The companion is sorted as its own file, so SortFile reads its own date
                        // taken and places it on its own.
                        rename.AddRange(SortFile(Path.GetDirectoryName(file) + "\\" + Path.GetFileNameWithoutExtension(file) + alsoExt, archivePath, sortFormat));
                    }
                }
            }

            return rename;
        }


        #endregion

        #region Set date
        /// <summary>
        /// Функтор на проверку существования файла с таким именем в папке переименования.
        /// Если файл существует, метод должен вернуть true.
        /// В противном случае - false
        /// </summary>
        public delegate bool RenameProblemResolver(string file, RenameFormat format);

        /// <summary>
        /// Returns without writing when an Add or Sub offset is all zero, when HasExif fails, or
        /// when Set yields a value equal to the current date.
        /// </summary>
        public static void SetDate(string file, DateSetType setType, UnsafeDate toSetDate, string[] findAlso = null)
        {
            if (setType == DateSetType.Add || setType == DateSetType.Sub)
            {
                if (toSetDate.Day == 0
                    && toSetDate.Hour == 0
                    && toSetDate.Minute == 0
                    && toSetDate.Month == 0
                    && toSetDate.Year == 0)
                    return;
            }

            if (!_exifToolsDaemon.HasExif(ref file, ref findAlso))
                return;



            DateTime newDate = _exifToolsDaemon.GetDateTaken(file);

            switch (setType)
            {
                case DateSetType.Add:
                    {
                        // The order is days, hours and minutes first, then months and years, and
                        // AddMonths clamps to the end of the month. In 2015, Jan 30 plus one day
                        // and one month gives Feb 28. Adding the month first would give Mar 1.
                        newDate = newDate.AddDays(toSetDate.Day);
                        newDate = newDate.AddHours(toSetDate.Hour);
                        newDate = newDate.AddMinutes(toSetDate.Minute);
                        newDate = newDate.AddMonths(toSetDate.Month);
                        newDate = newDate.AddYears(toSetDate.Year);
                        break;
                    }
                case DateSetType.Set:
                    {
                        // The seconds are chosen at random between 1 and 59, so the equality check
                        // below succeeds only if the current date matches to the second.
                        DateTime tmpDate = new DateTime(toSetDate.Year, toSetDate.Month, toSetDate.Day, toSetDate.Hour, toSetDate.Minute, new Random().Next(1, 60));
                        if (tmpDate.Equals(newDate))
                            return;
                        newDate = tmpDate;
                        break;
                    }
                case DateSetType.Sub:
                    {
                        newDate = newDate.AddDays(-toSetDate.Day);
                        newDate = newDate.AddHours(-toSetDate.Hour);
                        newDate = newDate.AddMinutes(-toSetDate.Minute);
                        newDate = newDate.AddMonths(-toSetDate.Month);
                        newDate = newDate.AddYears(-toSetDate.Year);
                        break;
                    }
            }


            _exifToolsDaemon.SetDateTaken(file, newDate);

            string tmpPath
                = Path.GetDirectoryName(file) + "\\" + Path.GetFileNameWithoutExtension(file);

            // Each companion gets the same new date as the image, at the path built from the
            // image's base name and the suffix.
            foreach (string findAlsoItem in findAlso)
                _exifToolsDaemon.SetDateTaken(tmpPath + findAlsoItem, newDate);
        }
        #endregion
    }
}
