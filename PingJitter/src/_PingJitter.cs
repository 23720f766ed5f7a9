using Iteration;

namespace Iteration
{
    internal interface ITypedCursor<T> : ICursor, IReleasable
    {
        /// <summary>
        /// SpecialName marks this as special to tooling; the new modifier hides the untyped
        /// GetCurrent, so callers through ICursor still get object.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        new T GetCurrent();
    }

    internal interface ICursor
    {
        bool MoveNext();
        object GetCurrent();
        void Reset();
    }

    internal interface ISequence
    {
        ICursor GetCursor();
    }

    internal interface ITypedSequence<T> : ISequence
    {
        /// <summary>
        /// Named GetEnumerator, unlike GetCursor on ISequence.
        /// </summary>
        ITypedCursor<T> GetEnumerator();
    }

    internal interface IReleasable
    {
        void Release();
    }
}
