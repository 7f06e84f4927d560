/*
 * Holds a project's name, id, root folder and frame counts. It derives the working folders from
 * the root: Images with an Originals subfolder, and Output with img and img_zoom subfolders.
 */
using System;
using System.IO;

namespace Jaldalix._3DMaker.Models.Projects
{
    public class Project : IProject
    {
        public String Name { get; set; }

        public String Id { get; set; }

        public String ProjectDirectory { get; set; }

        public String ImagesDirectory
        {
            // The paths are only combined, never created. A null ProjectDirectory makes
            // Path.Combine throw.
            get { return Path.Combine(ProjectDirectory, "Images"); }
        }

        public String OriginalImagesDirectory
        {
            get { return Path.Combine(ImagesDirectory, "Originals"); }
        }

        public String ExportDirectory
        {
            get { return Path.Combine(ProjectDirectory, "Output"); }
        }

        public String ExportedImagesDirectory
        {
            get { return Path.Combine(ExportDirectory, "img"); }
        }

        public String ExportedZoomImagesDirectory
        {
            get { return Path.Combine(ExportDirectory, "img_zoom"); }
        }


        public uint NumberOfVerticalFrames { get; set; }

        public uint NumberOfHorizontalFrames { get; set; }        
    }
}
