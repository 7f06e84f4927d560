/*
 * Builds numbered file names from a pattern in which a run of zeros sets the number's width:
 * "img000.jpg" with 7 gives "img007.jpg". Two methods probe upward from 1 and return the first
 * number with no existing file, one as a full path and one as a bare name. The third continues
 * after the last matching file in the directory. All of them format names through
 * GetNumericFileName.
 */
using System;
using System.IO;


namespace Jaldalix._3DMaker.Helpers
{
    public static class FileNameGenerator
    {
        public static string GenerateNextAvailableFilePath(string directory, string fileNamePattern)
        {
            // Gaps are reused: with img001 and img003 present, this returns img002. The loop has
            // no upper bound.
            int index = 1;
            while (true)
            {
                string fileName = GetNumericFileName(index, fileNamePattern);
                string filePath = Path.Combine(directory, fileName);
                if (!File.Exists(filePath)) return filePath;
                index++;
            }
        }

        public static string GenerateNextAvailableFileName(string directory, string fileNamePattern)
        {
            int index = 1;
            while (true)
            {
                string fileName = GetNumericFileName(index, fileNamePattern);
                string filePath = Path.Combine(directory, fileName);
                if (!File.Exists(filePath)) return fileName;
                index++;
            }
        }

        /// <summary>
        /// Only files with the pattern's prefix and extension are looked at, and only a name made of
        /// that prefix and digits counts. Otherwise numbering starts at 1.
        /// </summary>
        public static string GenerateNextLastAvailableFilePath(string directory, string fileNamePattern)
        {
            string fileName;
            // The prefix is the text before the number, "img" in "img000.jpg".
            string prefix = fileNamePattern.Substring(0, fileNamePattern.IndexOf('0'));
            // For "img000.jpg" this gives "img*.jpg". A pattern with no '0' fails at the Substring
            // above, because IndexOf returns -1.
            string pattern = prefix + '*' + Path.GetExtension(fileNamePattern);
            string[] files = Directory.GetFiles(directory, pattern);
            // Sorting is by string, so the last entry is the name that sorts last as text.
            Array.Sort(files);
            if (files.Length > 0)
            {
                string lastFile = files[files.Length - 1];
                string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(lastFile).Substring(prefix.Length);
                int lastFileNumber;
                // For example, img007.jpg leaves "007", which parses to 7, so the result is
                // img008.jpg. A remainder that is not a number falls through to number 1.
                if (Int32.TryParse(fileNameWithoutExtension, out lastFileNumber))
                {
                    int newFileNumber = lastFileNumber + 1;
                    fileName = GetNumericFileName(newFileNumber, fileNamePattern);
                    return Path.Combine(directory, fileName);
                }
            }
            fileName = GetNumericFileName(1, fileNamePattern); 
            return Path.Combine(directory, fileName);
        }

        private static string GetNumericFileName(int number, string fileNamePattern)
        {
            string formatInfo = GetFormatInfo(fileNamePattern);
            // Every occurrence of the zero run is replaced. A number wider than the run, such as
            // 1000 for "000", is written in full.
            string fileName = fileNamePattern.Replace(formatInfo, number.ToString(formatInfo));
            return fileName;
        }

        private static string GetFormatInfo(string fileNamePattern)
        {
            if (!fileNamePattern.Contains("0"))
                throw new ArgumentException("File name pattern invalid", fileNamePattern);
            int startIndex = fileNamePattern.IndexOf('0');
            int endIndex = fileNamePattern.LastIndexOf('0');
            // Takes everything from the first '0' to the last, so any other characters between
            // zeros become part of the format string.
            return fileNamePattern.Substring(startIndex, endIndex - startIndex + 1);
        }
    }
}
