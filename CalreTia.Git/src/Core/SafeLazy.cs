/*
 * Caches a factory result until Reset clears it. The value is built under a monitor lock on this
 * instance at first read, and later reads return the cached value without locking.
 */
using System;
using System.Threading;

namespace CalreTia.Git.Core
{
    public sealed class SafeLazy<T>
    {
        private readonly Func<T> _valueFactory;
        private T _value;
        private bool _valueCreated;

        public void Reset()
        {
            if (_valueCreated)
            {
                _valueCreated = false;
                _value = default;
            }
        }

        public SafeLazy(Func<T> valueFactory)
        {
            _valueFactory = valueFactory;
        }

        private T GetValue()
        {
            if (_valueCreated) return _value;
            // If the lock is not gained within three seconds, the factory is not called and the
            // current value, possibly default(T), is returned.
            if (!Monitor.TryEnter(this, 3_000)) return _value;
            try
            {
                if (Volatile.Read(ref _valueCreated)) return _value;
                _value = _valueFactory();
                _valueCreated = true;
            }
            finally
            {
                Monitor.Exit(this);
            }
            return _value;
        }

        public T Value => GetValue();

        public bool IsValueCreated => _valueCreated;
    }
}
