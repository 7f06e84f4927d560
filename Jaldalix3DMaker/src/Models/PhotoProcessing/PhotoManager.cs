/*
 * Holds the ordered list of loaded photos and the selected one, and sends edits either to a
 * single-photo command processor or to a batch processor. Rotate, resize, crop and watermark go
 * through the single processor, which queues them. Levels, brightness and contrast go there as
 * previews until they are applied or cancelled. ApplyToAll then replays that queue on every other
 * photo in one batch. _photosChanged marks batch edits that are not yet saved and gates saving and
 * restoring.
 */
using System;
using System.Collections.Generic;
using Jaldalix._3DMaker.Models.PhotoProcessing.Commands;
using BitmapSource = System.Windows.Media.Imaging.BitmapSource;
using Jaldalix._3DMaker.Components;
using Jaldalix._3DMaker.Helpers;
using IProgress = System.IProgress<int>;
using Rect = System.Windows.Rect;

namespace Jaldalix._3DMaker.Models.PhotoProcessing
{
    internal class PhotoManager : IPhotoManager
    {
        private readonly IPhotoCommandProcessor _photoCommandProcessor;
        private readonly IBatchPhotoCommandProcessor _batchPhotoCommandProcessor;
        private IPhoto _photo;
        /// <summary>
        /// ApplyToAll sets this. SaveAndRewriteAll, UpdateAll and RemoveAll clear it.
        /// </summary>
        private bool _photosChanged;

        /// <summary>
        /// Raised when the first photo is loaded and after ApplyToAll, so listeners can read
        /// CommonWidth and CommonHeight again.
        /// </summary>
        public event EventHandler SizeChanged;
        public List<IPhoto> Photos { get; private set; }
        
        public IPhoto Photo
        {
            get
            {
                return _photo;
            }
            // Only a non-null value is passed on, so after the selection is cleared the processor
            // still points at the previous photo.
            set
            {
                _photo = value;
                if (_photo != null)
                    _photoCommandProcessor.Photo = _photo;
            }
        }

        public bool IsPhotoSelected
        {
            get
            {
                return Photo != null;
            }
        }
        public bool CanUndo
        {
            get
            {
                return IsPhotoSelected && _photoCommandProcessor.CanUndo;                
            }
        }

        public bool CanRedo
        {
            get
            {
                return IsPhotoSelected && _photoCommandProcessor.CanRedo;               
            }
        }

        /// <summary>
        /// Export is blocked while queued edits on the selected photo have not been applied to the
        /// others.
        /// </summary>
        public bool CanExportResizedCopies
        {
            get { return !CanApplyToAll && Photos.Count > 0; }
        }

        public bool CanRestoreAll
        {
            get{ return Photos.Count > 0 && _photosChanged; }
        }

        public bool CanApplyToAll
        {
            get{ return IsPhotoSelected && _photoCommandProcessor.CommandsQueue.Count > 0; }
        }

        /// <summary>
        /// The first photo's size stands for all of them. An empty list returns 1 rather than 0.
        /// </summary>
        public int CommonHeight
        {
            get{ return Photos.Count == 0 ? 1 : Photos[0].Height; }
        }

        public int CommonWidth
        {
            get{ return Photos.Count == 0 ? 1 : Photos[0].Width; }
        }

        public bool CanSaveAll
        {
            get { return _photosChanged; }
        }

        public PhotoManager(IPhotoCommandProcessor photoCommandProcessor, IBatchPhotoCommandProcessor batchPhotoCommandProcessor)
        {
            _photoCommandProcessor = photoCommandProcessor;
            _batchPhotoCommandProcessor = batchPhotoCommandProcessor;

            Photos = new List<IPhoto>();
        }

        public IPhoto Add(string file)
        {
            return LoadPhoto(file);
        }

        /// <summary>
        /// Progress is the percentage of files loaded, in integer math. With three files it reports
        /// 33, 66 and 100.
        /// </summary>
        public IPhoto[] Add(string[] files, IProgress progress)
        {
            var photos = new IPhoto[files.Length];
            for (int i = 0; i < files.Length; i++)
            {
                string file = files[i];
                IPhoto photo = LoadPhoto(file);
                photos[i] = photo;
                progress.Report(100*(i + 1)/files.Length);
            }
            return photos;
        }

        /// <summary>
        /// If the removed photo was selected, the selection is cleared first. The remaining photos
        /// are then renumbered so that Number stays 1 to Count.
        /// </summary>
        public void Remove(IPhoto photo)
        {
            if (Photo == photo)
                Photo = null;

            Photos.Remove(photo);
            photo.Dispose();
            UpdatePhotoNumbers();
        }

        public void RemoveAll()
        {
            DisposeAll();

            Photo = null;
            Photos.Clear();
            _photosChanged = false;
        }

        public void Redo()
        {
            if (CanRedo)
            {
                _photoCommandProcessor.Redo();
            }
        }

        public void Undo()
        {
            if (CanUndo)
            {
                _photoCommandProcessor.Undo();
            }
        }

        /// <summary>
        /// Each edit command acts only on the selected photo, and nothing happens when no photo is
        /// selected.
        /// </summary>
        public void Rotate(int angle)
        {
            if (IsPhotoSelected)
            {
                var rotateCommand = new RotateCommand(angle);
                _photoCommandProcessor.Apply(rotateCommand);
            }
        }

        public void Resize(int width, int height)
        {
            if (IsPhotoSelected)
            {
                var resizeCommand = new ResizeCommand(width, height);
                _photoCommandProcessor.Apply(resizeCommand);
            }
        }

        public void AddWatermark(Rect rect, double opacity, BitmapSource watermarkSource)
        {
            if (IsPhotoSelected)
            {
                var watermarkCommand = new WatermarkCommand(rect, opacity, watermarkSource);
                _photoCommandProcessor.Apply(watermarkCommand);
            }
        }

        public void Crop(Rect rect)
        {
            if (IsPhotoSelected)
            {
                var cropCommand = new CropCommand(rect);
                _photoCommandProcessor.Apply(cropCommand);
            }
        }

        /// <summary>
        /// Previews go to the processor's preview mode and wait there for ApplyPreview or
        /// CancelPreview.
        /// </summary>
        public void PreviewLevels(int blackPoint, double middlePoint, int whitePoint, Histograms.Channel channel)
        {
            if (IsPhotoSelected)
            {
                _photoCommandProcessor.Preview(new LevelsCommand(blackPoint, middlePoint, whitePoint, channel));
            }
        }

        public void PreviewBrightness(double brightness)
        {
            if (IsPhotoSelected)
            {
                _photoCommandProcessor.Preview(new BrightnessCommand(brightness));
            }
        }

        public void PreviewContrast(double contrast)
        {
            if (IsPhotoSelected)
            {
                _photoCommandProcessor.Preview(new ContrastCommand(contrast));
            }
        }

        /// <summary>
        /// One clone-resize-export command is run over every photo in Photos.
        /// </summary>
        public void ResizeAndExportAll(int width, int height, GraphicFormat exportFormat, int qualityLevel, string directory, IProgress progress)
        {
            if (CanExportResizedCopies)
            {
                var commands = new List<IPhotoCommand> { new CloneResizeExportCommand(width, height, exportFormat, directory, qualityLevel) };
                _batchPhotoCommandProcessor.Apply(commands, Photos, progress);
            }
        }

        public void SaveAndRewriteAll(string directory, IProgress progress)
        {
            // The unsaved flag is cleared only when the save runs, so CanSaveAll stays false until
            // the next ApplyToAll.
            if (CanSaveAll)
            {
                var commands = new List<IPhotoCommand>
                                   {
                                       new CacheToFileCommand(),
                                       new DeleteFileCommand(),
                                       new ExportCommand(directory, GraphicFormat.JPG, 95)
                                   };

                _batchPhotoCommandProcessor.Apply(commands, Photos, progress);
                _photosChanged = false;
            }
        }

        public void RestoreAll(IProgress progress)
        {
            if (CanRestoreAll)
            {               
                UpdateAll(progress);
            }
        }

        /// <summary>
        /// This reloads every photo from its source file, clears the processor's command queues and
        /// resets the unsaved flag. Unlike RestoreAll, it runs even when nothing has changed.
        /// </summary>
        public void UpdateAll(IProgress progress)
        {
            var commands = new List<IPhotoCommand> { new LoadPhotoFromSourceFileCommand() };
            _batchPhotoCommandProcessor.Apply(commands, Photos, progress);
            _photoCommandProcessor.ClearCommandsQueues();
            _photosChanged = false;
        }

        /// <summary>
        /// The selected photo already has the edits, so it is left out. The queued commands, plus a
        /// CacheToFileCommand, run on the rest. Then the queues are cleared and the photos are
        /// marked as changed, which enables CanSaveAll.
        /// </summary>
        public void ApplyToAll(IProgress progress)
        {
            if (CanApplyToAll)
            {
                var photosToProcess = GetNonChangedPhotos();
                var applyCommands = GetApplyCommands();
                _batchPhotoCommandProcessor.Apply(applyCommands, photosToProcess, progress);
                
                OnSizeChanged(EventArgs.Empty);

                _photoCommandProcessor.ClearCommandsQueues();
                _photosChanged = true;
            }
        }

        public void ApplyPreview()
        {
            if (IsPhotoSelected && _photoCommandProcessor.IsPreviewMode)
            {
                _photoCommandProcessor.ApplyPreview();
            }
        }

        public void CancelPreview()
        {
            if (IsPhotoSelected && _photoCommandProcessor.IsPreviewMode)
            {
                _photoCommandProcessor.CancelPreview();
            }
        }

        /// <summary>
        /// Numbers are 1-based positions. A third photo added to a list of two gets Number 3. The
        /// first photo added becomes the selection, and SizeChanged is raised only when the list
        /// goes from empty to one.
        /// </summary>
        private IPhoto LoadPhoto(string file)
        {
            IPhoto photo = new Photo(file, 0);
            Photos.Add(photo);
            photo.Number = Photos.IndexOf(photo) + 1;
            if (Photo == null)
                Photo = photo;
            if (Photos.Count == 1)
                OnSizeChanged(EventArgs.Empty);
            return photo;
        }

        private void UpdatePhotoNumbers()
        {
            for (int i = 0; i < Photos.Count; i++)
            {
                Photos[i].Number = i + 1;
            }
        }

        private List<IPhoto> GetNonChangedPhotos()
        {
            // A copy is made so that removing the selected photo does not change Photos itself.
            var photosToProcess = new List<IPhoto>(Photos);
            photosToProcess.Remove(Photo);
            return photosToProcess;
        }

        private List<IPhotoCommand> GetApplyCommands()
        {
            // The CacheToFileCommand is appended to the list returned by CommandsQueue, and that
            // same list is returned.
            List<IPhotoCommand> applyCommands = _photoCommandProcessor.CommandsQueue;
            applyCommands.Add(new CacheToFileCommand());
            return applyCommands;
        }

        private void DisposeAll()
        {
            foreach (IPhoto photo in Photos)
            {
                photo.Dispose();
            }
        }

        private void OnSizeChanged(EventArgs e)
        {
            // The delegate is copied to a local first, so a handler unsubscribing between the
            // check and the call cannot cause a null invocation.
            EventHandler handler = SizeChanged;
            if (handler != null) handler(this, e);
        }
    }
}
