using System;

namespace Sydenor.Backend.Activity.Model
{
    /// <summary>
    /// An activity record stored on disk, either the legacy ActivityData or an ActivityUploadData.
    /// </summary>
    public interface IActivityData
    {
        Guid LocalId { get; }
    }
}
