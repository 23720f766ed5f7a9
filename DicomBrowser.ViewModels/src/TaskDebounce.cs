using System;
using System.Threading;
using System.Threading.Tasks;

namespace Voyance.Utils
{
    /// <summary>
    /// Runs the action with the last value scheduled once no other value has come for the delay; errors of the action
    /// go to the error handler.
    /// </summary>
    public class TaskDebounce<T>
    {
        private readonly TimeSpan _delay;
        private readonly Func<T, Task> _action;
        private readonly Action<Exception> _onError;
        private int _scheduled;

        public TaskDebounce(TimeSpan delay, Func<T, Task> action, Action<Exception> onError)
        {
            _delay = delay;
            _action = action;
            _onError = onError;
        }

        public void Schedule(T value)
        {
            int scheduled = Interlocked.Increment(ref _scheduled);
            Task.Delay(_delay)
                .ContinueWith(_ => scheduled == Volatile.Read(ref _scheduled) ? _action(value) : Task.CompletedTask)
                .Unwrap()
                .ContinueWith(task => _onError(task.Exception.GetBaseException()), TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
