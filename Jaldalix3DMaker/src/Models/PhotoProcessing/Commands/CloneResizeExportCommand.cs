namespace Jaldalix._3DMaker.Models.PhotoProcessing.Commands
{
    /// <summary>
    /// Exports a resized copy of the photo. The photo itself is resized only for the export and
    /// then given back its image.
    /// </summary>
    internal class CloneResizeExportCommand : IPhotoCommand
    {
        private readonly int _width;
        private readonly int _height;
        private readonly ExportCommand _exportCommand;

        public string CommandName
        {
            get { return "Clone, resize and export"; }
        }

        public CloneResizeExportCommand(int width, int height, GraphicFormat exportFormat, string directory, int qualityLevel)
        {
            _width = width;
            _height = height;
            _exportCommand = new ExportCommand(directory, exportFormat, qualityLevel);
        }

        public void Execute(IPhoto photo, bool undoIsEnabled)
        {
            // A new resize command each time, because it keeps the image it replaced for Undo.
            var resizeCommand = new ResizeCommand(_width, _height);
            resizeCommand.Execute(photo, true);
            _exportCommand.Execute(photo, false);
            resizeCommand.Undo();
        }

        public void Undo()
        {
            // do nothing: the photo is left as it was.
        }
    }
}
