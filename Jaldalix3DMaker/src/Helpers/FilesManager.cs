using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Jaldalix.OxLogger;

namespace Jaldalix._3DMaker.Helpers
{
    internal class FilesManager : IFilesManager
    {
        /// <summary>
        /// Copies every file and folder below the source, overwriting files of the same name.
        /// </summary>
        public void CopyDirectory(string sourceDirectory, string destinationDirectory)
        {
            Directory.CreateDirectory(destinationDirectory);
            foreach (var file in Directory.GetFiles(sourceDirectory))
                File.Copy(file, Path.Combine(destinationDirectory, Path.GetFileName(file)), true);
            foreach (var directory in Directory.GetDirectories(sourceDirectory))
                CopyDirectory(directory, Path.Combine(destinationDirectory, Path.GetFileName(directory)));
        }

        public List<string> GetFiles(string directory, string searchPattern)
        {
            return new List<string>(Directory.GetFiles(directory, searchPattern));
        }

        public void DeleteFile(string file)
        {
            File.Delete(file);
            Log.Write("File deleted: " + file, this);
        }

        /// <summary>
        /// Deletes the files of the folder itself; its subfolders stay.
        /// </summary>
        public void DeleteAllFiles(string directory)
        {
            foreach (var file in Directory.GetFiles(directory))
                File.Delete(file);
            Log.Write("All files deleted in " + directory, this);
        }

        /// <summary>
        /// The copy is numbered after the last numbered file of the folder. With the pattern
        /// "000.jpg" and 001.jpg and 002.jpg there, it becomes 003.jpg.
        /// </summary>
        public string RenameAndCopyFile(string file, string destinationDirectory, string namePattern)
        {
            var newFile = FileNameGenerator.GenerateNextLastAvailableFilePath(destinationDirectory, namePattern);
            File.Copy(file, newFile);
            return newFile;
        }

        /// <summary>
        /// Copies in the given order, so the numbers follow it. Progress uses integer division:
        /// 3 files report 33, 66 and 100.
        /// </summary>
        public string[] RenameAndCopyFiles(string[] files, string destinationDirectory, string namePattern, IProgress<int> progress)
        {
            var newFiles = new string[files.Length];
            for (int i = 0; i < files.Length; i++)
            {
                newFiles[i] = RenameAndCopyFile(files[i], destinationDirectory, namePattern);
                progress.Report(100*(i + 1)/files.Length);
            }
            return newFiles;
        }

        /// <summary>
        /// Opens the folder in the system's file browser.
        /// </summary>
        public void BrowseDirectory(string directory)
        {
            Process.Start(directory);
        }
    }
}
