using System;

namespace Brimerel.Xcalibur.Service.Module.Acquisition.Interfaces
{
    /// <summary>
    /// A sequence of the acquisition queue.
    /// </summary>
    public interface ISequenceData
    {
        Guid Id { get; }

        string Name { get; }
    }
}
