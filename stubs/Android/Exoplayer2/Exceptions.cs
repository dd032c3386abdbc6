// Stand-in for ExoPlayer 2.8's binding: the exceptions that the player reports and that the error
// parser names.
namespace Com.Google.Android.Exoplayer2
{
    /// <summary>
    /// What the player reports to OnPlayerError; its cause is what failed.
    /// </summary>
    public class ExoPlaybackException : Java.Lang.Exception
    {
        /// <summary>
        /// ExoPlayer's exception is made through its createForSource, createForRenderer and
        /// createForUnexpected factories and carries a type; this one takes any cause and has no
        /// type.
        /// </summary>
        public ExoPlaybackException(Java.Lang.Throwable cause) : base(cause?.Message, cause) { }
    }

    public class ParserException : Java.IO.IOException
    {
        public ParserException(string message = null) : base(message) { }
    }
}

namespace Com.Google.Android.Exoplayer2.Source
{
    public class BehindLiveWindowException : Java.IO.IOException { }
    public class UnrecognizedInputFormatException : ParserException { }
}

namespace Com.Google.Android.Exoplayer2.Mediacodec
{
    public static class MediaCodecRenderer
    {
        public class DecoderInitializationException : Java.Lang.Exception { }
    }

    public static class MediaCodecUtil
    {
        public class DecoderQueryException : Java.Lang.Exception { }
    }
}

namespace Com.Google.Android.Exoplayer2.Audio
{
    public class AudioSinkInitializationException : Java.Lang.Exception { }
    public class AudioSinkWriteException : Java.Lang.Exception { }

    public static class DefaultAudioSink
    {
        public class InvalidAudioTrackTimestampException : Java.Lang.RuntimeException { }
    }
}

namespace Com.Google.Android.Exoplayer2.Drm
{
    public class KeysExpiredException : Java.Lang.Exception { }

    public class UnsupportedDrmException : Java.Lang.Exception
    {
        public const int ReasonUnsupportedScheme = 1;
        public const int ReasonInstantiationError = 2;

        public UnsupportedDrmException(int reason) : base("Unsupported DRM: " + reason) => Reason = reason;

        public int Reason { get; }
    }
}

namespace Com.Google.Android.Exoplayer2.Upstream
{
    /// <summary>
    /// ExoPlayer's HttpDataSourceException also records whether opening, reading or closing failed;
    /// this stub keeps only the message and the DataSpec.
    /// </summary>
    public class HttpDataSourceException : Java.IO.IOException
    {
        public HttpDataSourceException(string message, DataSpec dataSpec) : base(message) => DataSpec = dataSpec;

        public DataSpec DataSpec { get; }
    }

    public class HttpDataSourceInvalidResponseCodeException : HttpDataSourceException
    {
        public HttpDataSourceInvalidResponseCodeException(int responseCode, DataSpec dataSpec)
            : base("Response code: " + responseCode, dataSpec) => ResponseCode = responseCode;

        public int ResponseCode { get; }
    }

    public static class Cache
    {
        public static class CacheDataSink
        {
            public class CacheDataSinkException : Java.IO.IOException { }
        }
    }

    public static class AssetDataSource
    {
        public class AssetDataSourceException : Java.IO.IOException { }
    }

    public static class ContentDataSource
    {
        public class ContentDataSourceException : Java.IO.IOException { }
    }

    public static class FileDataSource
    {
        public class FileDataSourceException : Java.IO.IOException { }
    }

    public static class UdpDataSource
    {
        public class UdpDataSourceException : Java.IO.IOException { }
    }

    public static class Loader
    {
        public class UnexpectedLoaderException : Java.IO.IOException { }
    }
}

namespace Com.Google.Android.Exoplayer2.Util
{
    public static class PriorityTaskManager
    {
        public class PriorityTooLowException : Java.IO.IOException { }
    }
}
