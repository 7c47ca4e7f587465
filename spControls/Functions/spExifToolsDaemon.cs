using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace spControls.Functions
{
    /// <summary>
    /// Keeps one ExifTool process running in its -stay_open mode between Start and Stop, so a run
    /// over many photos starts ExifTool once. Each command goes to its standard input one argument
    /// a line, ended by -execute; its output is read up to the {ready} line.
    /// </summary>
    public class spExifToolsDaemon
    {
        private const string DateFormat = "yyyy:MM:dd HH:mm:ss";

        private readonly string _exifToolPath;
        private readonly bool _keepBackups;
        private readonly object _sync = new object();
        private Process _process;
        private StreamWriter _input;

        /// <param name="exifToolPath">The ExifTool program, found through PATH when it has no folder.</param>
        /// <param name="keepBackups">False writes files in place, with no *_original copy beside them.</param>
        public spExifToolsDaemon(string exifToolPath, bool keepBackups)
        {
            _exifToolPath = exifToolPath;
            _keepBackups = keepBackups;
        }

        public void Start()
        {
            var startInfo = new ProcessStartInfo(_exifToolPath, "-stay_open True -@ -")
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                StandardOutputEncoding = new UTF8Encoding(false)
            };
            _process = Process.Start(startInfo);
            _input = new StreamWriter(_process.StandardInput.BaseStream, new UTF8Encoding(false)) { NewLine = "\n" };
        }

        /// <summary>
        /// Ends ExifTool; a daemon that is not running is left as it is.
        /// </summary>
        public void Stop()
        {
            lock (_sync)
            {
                if (_process == null)
                    return;
                _input.WriteLine("-stay_open");
                _input.WriteLine("False");
                _input.Flush();
                _process.WaitForExit();
                _process.Dispose();
                _process = null;
            }
        }

        /// <summary>
        /// The capture date (DateTimeOriginal) of the file.
        /// </summary>
        public DateTime GetDateTaken(string file)
        {
            string value = ReadDateTaken(file);
            if (value == "")
                throw new InvalidDataException("Нет даты съемки: " + file);
            return DateTime.ParseExact(value, DateFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Writes DateTimeOriginal; ExifTool picks where (the EXIF of a photo, the XMP of a
        /// sidecar, which it creates when missing).
        /// </summary>
        public void SetDateTaken(string file, DateTime date)
        {
            // ExifTool skips the blank line that keeping backups leaves.
            string output = Execute(_keepBackups ? "" : "-overwrite_original",
                "-DateTimeOriginal=" + date.ToString(DateFormat, CultureInfo.InvariantCulture),
                Path.GetFullPath(file));
            if (!Regex.IsMatch(output, @"\b1 image files (updated|created|unchanged)"))
                throw new IOException("ExifTool не записал дату съемки в " + file + ". " + output);
        }

        /// <summary>
        /// True when the file, or failing that one of its companions (the path without extension
        /// plus a findAlso suffix), has a capture date. For a companion, file becomes that
        /// companion and findAlso holds the first file's extension in its place. findAlso is never
        /// left null.
        /// </summary>
        public bool HasExif(ref string file, ref string[] findAlso)
        {
            if (findAlso == null)
                findAlso = new string[0];
            if (ReadDateTaken(file) != "")
                return true;

            string pathWithoutExtention = spPath.GetFilePathWithoutExtention(file);
            for (int i = 0; i < findAlso.Length; i++)
            {
                string companion = pathWithoutExtention + findAlso[i];
                if (ReadDateTaken(companion) != "")
                {
                    findAlso = (string[])findAlso.Clone();
                    findAlso[i] = Path.GetExtension(file);
                    file = companion;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// DateTimeOriginal as ExifTool prints it in DateFormat, or "" when the file has none.
        /// </summary>
        private string ReadDateTaken(string file)
        {
            return Execute("-s3", "-d", "%Y:%m:%d %H:%M:%S", "-DateTimeOriginal", Path.GetFullPath(file)).Trim();
        }

        /// <summary>
        /// Runs one command, file names in UTF-8, and returns what it printed before {ready}.
        /// </summary>
        private string Execute(params string[] arguments)
        {
            lock (_sync)
            {
                _input.WriteLine("-charset");
                _input.WriteLine("filename=utf8");
                foreach (string argument in arguments)
                    _input.WriteLine(argument);
                _input.WriteLine("-execute");
                _input.Flush();

                var output = new StringBuilder();
                string line;
                while ((line = _process.StandardOutput.ReadLine()) != null && !line.StartsWith("{ready"))
                    output.AppendLine(line);
                return output.ToString();
            }
        }
    }
}
