/*
 * Works on the photos of a project: adds and removes them, edits the selected Photo with undo,
 * redo and previews, and runs batch jobs over all photos with progress. CommonWidth, CommonHeight
 * and SizeChanged deal with the size the photos share.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Jaldalix._3DMaker.Models.PhotoProcessing
{
    public interface IPhotoManager
    {
        event EventHandler SizeChanged;

        IPhoto Photo { get; set; }
        bool IsPhotoSelected { get; }
        bool CanUndo { get; }
        bool CanRedo { get; }
        bool CanExportResizedCopies { get; }
        bool CanRestoreAll { get; }
        bool CanApplyToAll { get; }
        bool CanSaveAll { get; }
        int CommonHeight { get; }
        int CommonWidth { get; }

        IPhoto Add(string file);
        /// <summary>
        /// Returns the added photos as an array and reports progress as an integer.
        /// </summary>
        IPhoto[] Add(string[] files, IProgress<int> progress);
        void Remove(IPhoto photo);
        void RemoveAll();
        void Redo();
        void Undo();
        void Rotate(int angle);
        void AddWatermark(Rect rect, double opacity, BitmapSource watermarkSource);
        void Crop(Rect rect);
        /// <summary>
        /// The arguments have the same order and types as the LevelsCommand constructor.
        /// </summary>
        void PreviewLevels(int blackPoint, double middlePoint, int whitePoint, Histograms.Channel channel);
        void PreviewBrightness(double brightness);
        void PreviewContrast(double contrast);
        /// <summary>
        /// The arguments are those of CloneResizeExportCommand, but here the quality level comes
        /// before the directory.
        /// </summary>
        void ResizeAndExportAll(int width, int height, GraphicFormat exportFormat, int qualityLevel, string directory, IProgress<int> progress);
        void SaveAndRewriteAll(string directory, IProgress<int> progress);
        void RestoreAll(IProgress<int> progress);
        void UpdateAll(IProgress<int> progress);
        void ApplyToAll(IProgress<int> progress);
        void ApplyPreview();
        void CancelPreview();
    }
}
