using System;

namespace Brimerel.Xcalibur.Service.Utilities
{
    /// <summary>
    /// A stream of events of one kind that any part of the service may publish to.
    /// </summary>
    public interface ISubjectWrapper<T>
    {
        IObservable<T> Events { get; }

        void Publish(T args);
    }
}
