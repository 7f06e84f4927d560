/*
 * Applies a list of photo commands to a list of photos, reporting progress as an integer.
 */
using System;
using System.Collections.Generic;
using Jaldalix._3DMaker.Models.PhotoProcessing.Commands;

namespace Jaldalix._3DMaker.Models.PhotoProcessing
{
    public interface IBatchPhotoCommandProcessor
    {
        void Apply(List<IPhotoCommand> photoCommands, List<IPhoto> photos, IProgress<int> progress);
    }
}
