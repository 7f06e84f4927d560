/*
 * Disk work done by FilesManager: copying folder trees, listing and deleting files, copying files
 * under the next free number and opening a folder.
 */
using System;
using System.Collections.Generic;

namespace Jaldalix._3DMaker.Helpers
{
    public interface IFilesManager
    {
        void CopyDirectory(string sourceDirectory, string destinationDirectory);
        List<string> GetFiles(string directory, string searchPattern);
        void DeleteFile(string file);
        void DeleteAllFiles(string directory);
        string RenameAndCopyFile(string file, string destinationDirectory, string namePattern);
        /// <summary>
        /// FilesManager returns the new paths in the input's order and reports a percent after each
        /// file.
        /// </summary>
        string[] RenameAndCopyFiles(string[] files, string destinationDirectory, string namePattern, IProgress<int> progress);
        void BrowseDirectory(string directory);
    }
}
