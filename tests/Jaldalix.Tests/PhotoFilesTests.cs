/*
 * Checks the file helpers against real files in fresh temporary folders: FilesManager copying
 * photos into a project's image folder under numbered names, copying directory trees and clearing
 * a folder, and FileTypeAnalyzer telling formats apart. Pictures are genuine bitmaps saved in a
 * chosen format, so their headers are real while their names can disagree with them.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Jaldalix._3DMaker.Helpers;
using Jaldalix._3DMaker.Models.PhotoProcessing;
using Jaldalix._3DMaker.Models.Projects;
using Xunit;

namespace Jaldalix.Tests
{
    public class PhotoFilesTests
    {
        /// <summary>
        /// Writes a blank 8 by 6 bitmap in the given encoding under the given name; the using block
        /// disposes the bitmap after saving and before the path is returned.
        /// </summary>
        private static string SavePicture(string directory, string name, ImageFormat format)
        {
            var file = Path.Combine(directory, name);
            using (var bitmap = new Bitmap(8, 6))
                bitmap.Save(file, format);
            return file;
        }

        [Fact]
        public void AddedPhotosAreNumberedCopiesAndASecondAddContinuesTheNumbers()
        {
            var source = TempDirectory.Create();
            var projectManager = new ProjectManager { WorkingDirectory = TempDirectory.Create() };
            projectManager.CreateProject("Shoe", projectManager.GetRandomId());
            var images = projectManager.Project.ImagesDirectory;
            var filesManager = new FilesManager();
            var reported = new System.Collections.Generic.List<int>();
            // Reports run on the calling thread, so the list already holds every reported value
            // when the assertions read it.
            var progress = new SynchronousProgress(reported.Add);
            var first = new[] { SavePicture(source, "IMG_9.jpg", ImageFormat.Jpeg), SavePicture(source, "IMG_10.jpg", ImageFormat.Jpeg) };

            var copied = filesManager.RenameAndCopyFiles(first, images, "000.jpg", progress);
            var copiedLater = filesManager.RenameAndCopyFile(first[0], images, "000.jpg");

            // Numbering follows the array order, not the source names, and starts just above the
            // pattern's zeros: IMG_9.jpg becomes 001.jpg and IMG_10.jpg becomes 002.jpg.
            Assert.Equal(new[] { Path.Combine(images, "001.jpg"), Path.Combine(images, "002.jpg") }, copied);
            // A later single copy with the same pattern goes on after the existing 002.jpg instead
            // of starting again.
            Assert.Equal(Path.Combine(images, "003.jpg"), copiedLater);
            // A pattern with a prefix, as in the documented example, goes on from its own last number.
            filesManager.RenameAndCopyFile(first[0], images, "img000.jpg");
            Assert.Equal(Path.Combine(images, "img002.jpg"), filesManager.RenameAndCopyFile(first[0], images, "img000.jpg"));
            // Copying two files in one call is expected to report 50 and then 100.
            Assert.Equal(new[] { 50, 100 }, reported);
            Assert.True(File.Exists(first[0]), "the source file stays");

            // Clearing the image folder has to remove its files while the project's subfolders
            // stay in place.
            filesManager.DeleteAllFiles(images);

            Assert.Empty(filesManager.GetFiles(images, "*.*"));
            Assert.True(Directory.Exists(projectManager.Project.OriginalImagesDirectory), "subfolders stay");
        }

        [Fact]
        public void CopyDirectoryCopiesSubfoldersAndOverwrites()
        {
            var source = TempDirectory.Create();
            Directory.CreateDirectory(Path.Combine(source, "img"));
            File.WriteAllText(Path.Combine(source, "index.html"), "new");
            File.WriteAllText(Path.Combine(source, "img", "001.jpg"), "frame");
            var destination = TempDirectory.Create();
            // A stale file at the destination checks that the copy replaces it.
            File.WriteAllText(Path.Combine(destination, "index.html"), "old");

            new FilesManager().CopyDirectory(source, destination);

            Assert.Equal("new", File.ReadAllText(Path.Combine(destination, "index.html")));
            Assert.Equal("frame", File.ReadAllText(Path.Combine(destination, "img", "001.jpg")));
        }

        [Fact]
        public void FileTypeAnalyzerReadsTheHeaderNotTheExtension()
        {
            var directory = TempDirectory.Create();
            var analyzer = new FileTypeAnalyzer();
            var unknown = Path.Combine(directory, "notes.jpg");
            File.WriteAllText(unknown, "plain text");

            // Each name carries the extension of a different format, so a right answer can only
            // come from the file's header, and a text file named .jpg must come back as unknown.
            Assert.Equal("jpg", analyzer.GetFileType(SavePicture(directory, "a.png", ImageFormat.Jpeg)));
            Assert.Equal("png", analyzer.GetFileType(SavePicture(directory, "b.bmp", ImageFormat.Png)));
            Assert.Equal("bmp", analyzer.GetFileType(SavePicture(directory, "c.jpg", ImageFormat.Bmp)));
            Assert.Equal("unknown", analyzer.GetFileType(unknown));
        }

        /// <summary>
        /// System.Progress reports on the thread pool; this one reports at once.
        /// </summary>
        private class SynchronousProgress : IProgress<int>
        {
            private readonly Action<int> _report;
            public SynchronousProgress(Action<int> report) { _report = report; }
            public void Report(int value) { _report(value); }
        }
    }
}
