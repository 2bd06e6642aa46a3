namespace Enterprise.ObjectStore
{
    using System;
    using System.IO;
    using Enterprise.Common.Interop;

    /// <summary>
    /// A stored object: a stream with an id.
    /// </summary>
    public interface IStoreObject : IStream, IDisposable
    {
        Guid Id { get; }
    }

    /// <summary>
    /// Creates stored objects.
    /// </summary>
    public interface IObjectStore
    {
        IStoreObject CreateObject();
    }

    /// <summary>
    /// A store whose objects hold their bytes in memory.
    /// </summary>
    public class MemoryObjectStore : IObjectStore
    {
        public IStoreObject CreateObject()
        {
            return new MemoryStoreObject();
        }

        /// <summary>
        /// An object held in memory.
        /// </summary>
        private sealed class MemoryStoreObject : IStoreObject
        {
            private readonly MemoryStream _content = new MemoryStream();

            public Guid Id { get; } = Guid.NewGuid();

            public int Read(byte[] buffer, int offset, int count)
            {
                return _content.Read(buffer, offset, count);
            }

            public void Write(byte[] buffer, int offset, int count)
            {
                _content.Write(buffer, offset, count);
            }

            public long Seek(long offset, SeekOrigin origin)
            {
                return _content.Seek(offset, origin);
            }

            public void Dispose()
            {
                _content.Dispose();
            }
        }
    }
}

namespace Common
{
    using System;
    using System.IO;
    using Enterprise.Common.Logging;

    /// <summary>
    /// Loads an assembly early, before the CLR type loader lock can be hit.
    /// </summary>
    public static class ClrBugWalkaround
    {
        public static void DoWalkaround<T>()
        {
            GC.KeepAlive(typeof(T).Assembly);
        }
    }

    /// <summary>
    /// What a component has before its own logging is set up.
    /// </summary>
    public static class ProductStartupEnvironment
    {
        public static StartupEmergencyLogger CreateStartupEmergencyLoggerInstance(string componentName)
        {
            return new StartupEmergencyLogger(componentName);
        }
    }

    /// <summary>
    /// Appends a component's startup failures to a file in the temp folder.
    /// </summary>
    public sealed class StartupEmergencyLogger : IDisposable
    {
        private readonly string _componentName;
        private readonly FileComponentLogger _logger;

        public StartupEmergencyLogger(string componentName)
        {
            _componentName = componentName;
            _logger = new FileComponentLogger { FileName = Path.Combine(Path.GetTempPath(), componentName + ".startup.log") };
        }

        public void Write(Exception exception)
        {
            _logger.Write(EventSeverity.Error, _componentName + ": " + exception);
        }

        public void Dispose()
        {
        }
    }
}

namespace Common.PerformanceCounters
{
    using System;
    using System.Diagnostics;
    using System.Threading;

    /// <summary>
    /// Times scopes.
    /// </summary>
    public interface IStopwatchCounter
    {
        IDisposable Start();
    }

    /// <summary>
    /// Adds each finished scope's elapsed time to its totals.
    /// </summary>
    public class StopwatchCounter : IStopwatchCounter
    {
        private long _count;
        private long _totalTicks;

        public long Count
        {
            get { return Interlocked.Read(ref _count); }
        }

        public TimeSpan TotalElapsed
        {
            get { return TimeSpan.FromTicks(Interlocked.Read(ref _totalTicks)); }
        }

        public IDisposable Start()
        {
            return new Scope(this, Stopwatch.StartNew());
        }

        /// <summary>
        /// Adds its elapsed time to the counter when disposed.
        /// </summary>
        private sealed class Scope : IDisposable
        {
            private readonly StopwatchCounter _counter;
            private readonly Stopwatch _stopwatch;

            public Scope(StopwatchCounter counter, Stopwatch stopwatch)
            {
                _counter = counter;
                _stopwatch = stopwatch;
            }

            public void Dispose()
            {
                Interlocked.Increment(ref _counter._count);
                Interlocked.Add(ref _counter._totalTicks, _stopwatch.Elapsed.Ticks);
            }
        }
    }
}
