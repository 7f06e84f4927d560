/*
 * Guesses a file's type from its first ten bytes and returns a short extension or "unknown".
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Jaldalix._3DMaker.Models.PhotoProcessing
{
    internal class FileTypeAnalyzer : IFileTypeAnalyzer
    {
        public String GetFileType(String filePath)
        {
            Byte[] bytes = new Byte[10];
            using (FileStream reader = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                // A shorter file fills fewer bytes, leaving the rest zero.
                reader.Read(bytes, 0, 10);
            }
            // Gives uppercase hex pairs joined by hyphens, the format of the patterns below.
            String bytesStr = BitConverter.ToString(bytes);
            Debug.WriteLine("File bytes: " + bytesStr);
            // Contains matches a pattern anywhere in the ten bytes, not only at the start, and the
            // first match wins, so the short two-byte pattern is tested last.
            if (bytesStr.Contains("FF-D8-FF")) return "jpg";
            if (bytesStr.Contains("49-49-2A-00-10-00-00-00-43-52")) return "cr2";
            if (bytesStr.Contains("49-49-1A-00-00-00-48-45-41-50")) return "crw";
            if (bytesStr.Contains("4D-4D-00-2A-00-00-00-08-00")) return "nef";
            if (bytesStr.Contains("49-49-2A-00-08-00-00")) return "nef";
            if (bytesStr.Contains("89-50-4E-47-0D-0A-1A-0A")) return "png";
            if (bytesStr.Contains("42-4D")) return "bmp";
            return "unknown";
        }
    }
}
