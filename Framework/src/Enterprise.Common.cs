namespace Enterprise.Common
{
    using System;
    using System.IO;
    using Enterprise.Common.Interop;

    /// <summary>
    /// Argument checks.
    /// </summary>
    public static class Guard
    {
        public static void CheckNotNull(object value, string name)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }

        public static T GetNotNull<T>(T value, string name) where T : class
        {
            CheckNotNull(value, name);
            return value;
        }

        public static T GetNotNull<T>(T value, Func<Exception> createException) where T : class
        {
            if (value == null)
            {
                throw createException();
            }

            return value;
        }

        public static void CheckNotEmpty(string value, string name)
        {
            CheckNotNull(value, name);
            if (value.Length == 0)
            {
                throw new ArgumentException("Value is empty", name);
            }
        }
    }

    /// <summary>
    /// Checks every property of an anonymous object, such as <c>new { a, b }</c>, against null.
    /// </summary>
    public static class AdvancedGuard
    {
        public static void CheckValuesNotNull(object values)
        {
            foreach (var property in values.GetType().GetProperties())
            {
                Guard.CheckNotNull(property.GetValue(values), property.Name);
            }
        }
    }

    /// <summary>
    /// Thrown when a collaborator breaks its contract.
    /// </summary>
    public class ContractViolationException : Exception
    {
        public ContractViolationException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Copies the rest of one stream into another and gives the target back.
    /// </summary>
    public static class StreamCarryExtension
    {
        private const int BufferSize = 81920;

        public static IStream CarryAll(this Stream source, IStream target)
        {
            Carry(source.Read, target.Write);
            return target;
        }

        public static Stream CarryAll(this IStream source, Stream target)
        {
            Carry(source.Read, target.Write);
            return target;
        }

        private static void Carry(Func<byte[], int, int, int> read, Action<byte[], int, int> write)
        {
            var buffer = new byte[BufferSize];
            int count;
            while ((count = read(buffer, 0, buffer.Length)) > 0)
            {
                write(buffer, 0, count);
            }
        }
    }
}

namespace Enterprise.Common.Interop
{
    using System.IO;

    /// <summary>
    /// A stream of bytes.
    /// </summary>
    public interface IStream
    {
        int Read(byte[] buffer, int offset, int count);

        void Write(byte[] buffer, int offset, int count);

        long Seek(long offset, SeekOrigin origin);
    }
}

namespace Enterprise.Common.Helpers
{
    using System.IO;
    using System.Reflection;

    /// <summary>
    /// Paths of the running program.
    /// </summary>
    public static class PathHelper
    {
        public static string GetExecutingAssemblyDirectoryFullPath()
        {
            return Path.GetDirectoryName(Path.GetFullPath(Assembly.GetExecutingAssembly().Location));
        }
    }
}

namespace Enterprise.Common.Threading
{
    using System;
    using System.Threading;

    /// <summary>
    /// A re-entrant lock taken for the life of the scope that <see cref="Guard"/> gives.
    /// </summary>
    public sealed class ConcurrenceGuard
    {
        private readonly object _lock = new object();

        public IDisposable Guard()
        {
            Monitor.Enter(_lock);
            return new Scope(_lock);
        }

        /// <summary>
        /// Leaves the lock when disposed.
        /// </summary>
        private sealed class Scope : IDisposable
        {
            private object _lock;

            public Scope(object lockObject)
            {
                _lock = lockObject;
            }

            public void Dispose()
            {
                if (_lock != null)
                {
                    Monitor.Exit(_lock);
                    _lock = null;
                }
            }
        }
    }
}

namespace Enterprise.Common.XmlSerialization
{
    using System;
    using System.Collections.Concurrent;
    using System.Xml.Serialization;

    /// <summary>
    /// Gives the XML serializer of a type.
    /// </summary>
    public interface IXmlSerializerProvider
    {
        XmlSerializer GetSerializer(Type type);
    }

    /// <summary>
    /// Makes each type's serializer once.
    /// </summary>
    public class XmlSerializerProvider : IXmlSerializerProvider
    {
        private readonly ConcurrentDictionary<Type, XmlSerializer> _serializers = new ConcurrentDictionary<Type, XmlSerializer>();

        public XmlSerializer GetSerializer(Type type)
        {
            return _serializers.GetOrAdd(type, key => new XmlSerializer(key));
        }
    }
}

namespace Enterprise.Common.Logging
{
    using System;
    using System.IO;

    /// <summary>
    /// Severity of a log entry.
    /// </summary>
    public enum EventSeverity
    {
        Verbose,
        Warning,
        Error
    }

    /// <summary>
    /// Writes a component's log entries.
    /// </summary>
    public interface IComponentLogger
    {
        void Write(EventSeverity severity, string text);
    }

    /// <summary>
    /// Appends one line an entry to the file <see cref="FileName"/>.
    /// </summary>
    public class FileComponentLogger : IComponentLogger
    {
        private static readonly object FileLock = new object();

        public string FileName { get; set; }

        public void Write(EventSeverity severity, string text)
        {
            lock (FileLock)
            {
                File.AppendAllText(FileName, string.Format("{0:o} {1}: {2}{3}", DateTime.Now, severity, text, Environment.NewLine));
            }
        }
    }
}
