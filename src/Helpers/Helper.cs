/*
 * Helpers for date strings, object-to-dictionary conversion, clearing the sign-in workflow's
 * session entries, and storing files in a temp folder under the application root. The four file
 * methods build a path from the temp root plus an optional subfolder and a file name, then pass it
 * through GetTempPath, which throws for anything that resolves outside that root. Each file method
 * catches its own exceptions, logs them, and reports failure as false or an empty array rather
 * than throwing.
 */
using DaltaRix.Constants;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Web;
using System.Web.Hosting;

namespace DaltaRix.Helpers
{
    public static class Helper
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(Helper));
        /// <summary>
        /// Fixed once at type initialization as the application's physical path combined with the
        /// configured folder; it is the root that every file path is checked against.
        /// </summary>
        private static readonly string _directory = Path.Combine(HostingEnvironment.ApplicationPhysicalPath, GARTEVIO.FolderPath);

        public static string FormatDate(string date)
        {
            // Unlike ValidateDate, this throws FormatException when neither input pattern matches.
            // Output uses a 12-hour clock with a designator, so 14:30 becomes 02:30 PM.
            return DateTime.ParseExact(date, new string[] { "yyyyMMdd.HHmmss", "yyyy-MM-ddTHH:mm:ss" }, CultureInfo.InvariantCulture, DateTimeStyles.None).ToString("yyyy-MM-dd hh:mm tt");
        }

        public static bool ValidateDate(string date)
        {
            // Accepts only a 24-hour time with no seconds, such as 14:30 after the date part.
            bool valid = DateTime.TryParseExact(date, "yyyy-MM-dd HH:mm", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out _);

            return valid;
        }

        public static Dictionary<string, object> ToKeyValues(object obj)
        {
            // Round-trips through JSON, so property names follow any Json.NET attributes on the
            // type, integers come back as long, and nested objects stay JSON tokens rather than
            // plain values.
            var json = JsonConvert.SerializeObject(obj);
            var keyValues = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);

            return keyValues;
        }

        public static void ClearSession()
        {
            // Needs a current request with session state enabled.
            var session = HttpContext.Current.Session;

            session[Const.MessageInfo] = null;
            session[Const.MsgDetails] = null;
            session[Const.FaxOptions] = null;
            session[Const.Documents] = null;
            session[Const.Recipients] = null;
            session[MFP.FileName] = null;
        }

        #region UploadFile To/From Temp folder

        private static string GetTempPath(string path)
        {
            // Separator is trimmed so that a root with or without a trailing slash compares the
            // same.
            var root = Path.GetFullPath(_directory).TrimEnd(Path.DirectorySeparatorChar);
            var fullPath = Path.GetFullPath(path);

            // Appending the separator stops a sibling such as a root named temp2 from passing as
            // inside temp; a subfolder or file name containing .. that resolves above the root
            // makes this throw.
            if (!fullPath.Equals(root, StringComparison.OrdinalIgnoreCase) &&
                !fullPath.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                throw new UnauthorizedAccessException("Path " + path + " is outside the temp folder!");
            }

            return fullPath;
        }

        public static bool UploadFile(string fileName, byte[] fileBytes, string folder = null)
        {
            try
            {
                _log.Info("Upload file " + fileName + " to temp folder");

                // The folder and the final file path are both checked, because either part could
                // escape the root.
                var directory = GetTempPath(string.IsNullOrEmpty(folder) ? _directory : _directory + "\\" + folder);
                var path = GetTempPath(directory + "\\" + fileName);

                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                // FileMode.Create replaces any existing file of the same name.
                using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write))
                {
                    stream.Write(fileBytes, 0, fileBytes.Length);
                    return true;
                }


            }
            catch (Exception e)
            {
                _log.Error(e);
            }

            return false;
        }

        public static bool IsFileReady(string fileName, string folder = null)
        {
            try
            {
                _log.Info("Look for file " + fileName + " in temp folder");

                var directory = GetTempPath(string.IsNullOrEmpty(folder) ? _directory : _directory + "\\" + folder);
                var path = GetTempPath(directory + "\\" + fileName);

                if (File.Exists(path))
                {
                    // Opening the file fails with IOException while another process still holds
                    // it, which is treated as not ready yet and returned as false without logging.
                    using (StreamReader stream = new StreamReader(path))
                    {
                        stream.Peek();
                        return true;
                    }
                }
                else
                {
                    // A missing file is reported through the general catch, so it is logged,
                    // unlike a locked one.
                    throw new Exception("File " + fileName + " does not exist!");
                }

            }
            catch (IOException)
            {
                return false;
            }
            catch (Exception e)
            {
                _log.Error(e);
            }

            return false;
        }

        public static byte[] GetFile(string fileName, string folder = null)
        {
            // Callers get an empty array both for a missing file and for any failure, so the two
            // cannot be told apart.
            byte[] fileBytes = new byte[0];

            try
            {
                _log.Info("Retrieve file " + fileName + " from temp folder");

                var directory = GetTempPath(string.IsNullOrEmpty(folder) ? _directory : _directory + "\\" + folder);
                var path = GetTempPath(directory + "\\" + fileName);

                if (File.Exists(path))
                {
                    fileBytes = File.ReadAllBytes(path);
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
            }

            return fileBytes;
        }

        public static bool DeleteFile(string fileName, string folder = null)
        {
            try
            {
                _log.Info("Delete file from temp folder");

                var directory = GetTempPath(string.IsNullOrEmpty(folder) ? _directory : _directory + "\\" + folder);
                var path = GetTempPath(directory + "\\" + fileName);

                // Returns false for a file that is already gone.
                if (File.Exists(path))
                {
                    var file = new FileInfo(path);

                    file.Delete();

                    return true;
                }

            }
            catch (Exception e)
            {
                _log.Error(e);
            }

            return false;
        }

        #endregion
    }
}
