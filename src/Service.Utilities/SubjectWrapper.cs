/*
 * Wraps a Reactive subject made thread-safe with Subject.Synchronize, so publishers on several
 * threads deliver events one at a time.
 */
using System;
using System.Reactive.Subjects;

namespace Brimerel.Xcalibur.Service.Utilities
{
    public class SubjectWrapper<T> : ISubjectWrapper<T>
    {
        private readonly ISubject<T> _subject = Subject.Synchronize(new Subject<T>());

        public IObservable<T> Events => _subject;

        public void Publish(T args)
        {
            _subject.OnNext(args);
        }
    }
}
