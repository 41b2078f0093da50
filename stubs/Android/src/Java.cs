// Stand-in for the Java binding part of Mono.Android (Java.Lang, Java.IO, Java.Util): the few Java types
// the project's Android files name, working over .NET.
using System;
using System.Collections.Generic;

namespace Java.Lang
{
    /// <summary>Base of every bound Java type. Dispose releases the (here: managed only) peer.</summary>
    public class Object : IDisposable
    {
        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            IsDisposed = true;
        }

        /// <summary>Wraps a plain value the way the binding wraps java.lang.String / Integer / … .</summary>
        internal static Object From_Value(object value)
        {
            return value == null ? null : value as Object ?? new Boxed_Value(value);
        }

        sealed class Boxed_Value : Object
        {
            readonly object value;
            public Boxed_Value(object value) { this.value = value; }
            public override string ToString() => Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            public override bool Equals(object obj) => obj is Boxed_Value b ? Equals(value, b.value) : Equals(value, obj);
            public override int GetHashCode() => value.GetHashCode();
        }
    }

    /// <summary>java.lang.Class: the runtime class of a bound type.</summary>
    public sealed class Class : Object
    {
        internal Type Type { get; }

        Class(Type type) { Type = type; }

        public static Class FromType(Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            return new Class(type);
        }

        public override string ToString() => "class " + Type.FullName;
    }

    /// <summary>java.lang.RuntimeException.</summary>
    public class RuntimeException : System.Exception
    {
        public RuntimeException(string message) : base(message) { }
    }

    /// <summary>java.lang.IllegalStateException, thrown by an API called in the wrong state.</summary>
    public class IllegalStateException : RuntimeException
    {
        public IllegalStateException(string message) : base(message) { }
    }
}

namespace Java.IO
{
    /// <summary>java.io.File: an abstract path name.</summary>
    public class File : Java.Lang.Object
    {
        public static string Separator => "/";

        readonly string path;

        public File(string pathname)
        {
            path = pathname ?? throw new ArgumentNullException(nameof(pathname));
        }

        public string AbsolutePath => System.IO.Path.IsPathRooted(path) || path.Contains("://") ? path : System.IO.Path.GetFullPath(path);

        public override string ToString() => path;
    }
}

namespace Java.Util
{
    /// <summary>java.util.UUID.</summary>
    public sealed class UUID : Java.Lang.Object
    {
        readonly Guid guid;
        UUID(Guid guid) { this.guid = guid; }

        public static UUID RandomUUID() => new UUID(Guid.NewGuid());

        public override string ToString() => guid.ToString("D");
        public override bool Equals(object obj) => obj is UUID u && u.guid == guid;
        public override int GetHashCode() => guid.GetHashCode();
    }
}

namespace Java.Util.Logging
{
    /// <summary>java.util.logging.Logger: named loggers writing to the console.</summary>
    public class Logger : Java.Lang.Object
    {
        static readonly Dictionary<string, Logger> loggers = new Dictionary<string, Logger>();

        public string Name { get; }
        Logger(string name) { Name = name; }

        public static Logger GetLogger(string name)
        {
            lock (loggers)
            {
                if (!loggers.TryGetValue(name, out var logger))
                    loggers[name] = logger = new Logger(name);
                return logger;
            }
        }

        public void Info(string msg) => Console.WriteLine("[" + Name + "] " + msg);
    }
}
