/*
 * Runs the same command list over each photo, using a separate PhotoCommandProcessor per photo.
 * The second overload also reports percent progress.
 */
using System;
using System.Collections.Generic;
using Jaldalix._3DMaker.Models.PhotoProcessing.Commands;
using Jaldalix.OxHelpers;

namespace Jaldalix._3DMaker.Models.PhotoProcessing
{
    class BatchPhotoCommandProcessor : IBatchPhotoCommandProcessor
    {
        public void Apply(List<IPhotoCommand> photoCommands, List<IPhoto> photos)
        {
            foreach (var photo in photos)
            {
                var photoProcessor = new PhotoCommandProcessor(photo);
                photoProcessor.Apply(photoCommands, null);
            }
        }

        public void Apply(List<IPhotoCommand> photoCommands, List<IPhoto> photos, IProgress<int> progress)
        {
            for (var i = 0; i < photos.Count; i++)
            {
                var photo = photos[i];
                var photoProcessor = new PhotoCommandProcessor(photo);
                photoProcessor.Apply(photoCommands, null);
                // Integer percentage after each photo: with 3 photos it reports 33, 66, 100. An
                // empty list reports nothing.
                progress.Report(100 * (i + 1) / photos.Count);
            }
        }
    }
}
