// Stand-in for Mono.Android's Java.* bindings: the Java objects, exceptions, cookies and UUIDs that
// the project's code names. Java exceptions derive from System.Exception as in Mono.Android.
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public Object() { }
        /// <summary>
        /// The JNI handle and the ownership are ignored in this stub. Mono.Android wraps the given
        /// Java reference.
        /// </summary>
        public Object(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }

        /// <summary>
        /// Disposing does nothing in this stub. Mono.Android releases the Java reference here.
        /// </summary>
        public virtual void Dispose() { }

        /// <summary>
        /// As in Mono.Android, only a Java double casts to double.
        /// </summary>
        public static explicit operator double(Object value) => value is Double d ? d.Value : throw new InvalidCastException();

        public static implicit operator Object(double value) => new Double(value);
    }

    public sealed class Double : Object
    {
        public Double(double value) => Value = value;

        public double Value { get; }
    }

    public sealed class Float : Object
    {
        public Float(float value) => Value = value;

        public float Value { get; }
    }

    public static class Integer
    {
        public static string ToString(int value) => value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public class Throwable : System.Exception
    {
        private readonly string message;

        public Throwable() { }
        public Throwable(string message, Throwable cause = null) : base(message, cause) => this.message = message;

        /// <summary>
        /// As in Mono.Android, null when the exception was given no message.
        /// </summary>
        public override string Message => message;
        public Throwable Cause => InnerException as Throwable;
        public string LocalizedMessage => Message;
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message, Throwable cause = null) : base(message, cause) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException(string message = null, Throwable cause = null) : base(message, cause) { }
    }

    public class IllegalStateException : RuntimeException
    {
        public IllegalStateException(string message = null) : base(message) { }
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException(string message = null, Java.Lang.Throwable cause = null) : base(message, cause) { }
    }

    public class EOFException : IOException
    {
        public EOFException(string message = null) : base(message) { }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message = null) : base(message) { }
    }

    public class UnsupportedEncodingException : IOException
    {
        public UnsupportedEncodingException(string message = null) : base(message) { }
    }
}

namespace Java.Net
{
    public class UnknownHostException : Java.IO.IOException
    {
        public UnknownHostException(string message = null) : base(message) { }
    }

    public class SocketTimeoutException : Java.IO.IOException
    {
        public SocketTimeoutException(string message = null) : base(message) { }
    }

    public class MalformedURLException : Java.IO.IOException
    {
        public MalformedURLException(string message = null) : base(message) { }
    }

    public enum CookiePolicy
    {
        AcceptAll,
        AcceptNone,
        AcceptOriginalServer,
    }

    public abstract class CookieHandler : Java.Lang.Object
    {
        public static CookieHandler Default { get; set; }
    }

    /// <summary>
    /// Keeps the cookies of HTTP responses under the policy it is given.
    /// </summary>
    public class CookieManager : CookieHandler
    {
        public CookiePolicy Policy { get; private set; } = CookiePolicy.AcceptOriginalServer;
        public System.Net.CookieContainer Cookies { get; } = new System.Net.CookieContainer();

        /// <summary>
        /// The policy is only stored in this stub. java.net.CookieManager uses it to decide which
        /// cookies to keep.
        /// </summary>
        public void SetCookiePolicy(CookiePolicy cookiePolicy) => Policy = cookiePolicy;
    }
}

namespace Java.Util
{
    public sealed class UUID : Java.Lang.Object
    {
        public UUID(Guid value) => Value = value;

        public Guid Value { get; }

        public override bool Equals(object obj) => obj is UUID other && other.Value == Value;
        public override int GetHashCode() => Value.GetHashCode();
    }
}
