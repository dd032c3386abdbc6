// Stand-in for Mono.Android's Android.Media: audio focus, which the device grants, and the media
// codec and DRM exceptions that the error parser names.
namespace Android.Media
{
    public enum AudioFocus
    {
        Loss = -1,
        Gain = 1,
    }

    public enum AudioFocusRequest
    {
        Failed = 0,
        Granted = 1,
    }

    public enum Stream
    {
        Music = 3,
    }

    public enum AudioUsageKind
    {
        Media = 1,
    }

    public enum AudioContentType
    {
        Movie = 3,
    }

    public enum MediaCodecErrorCode
    {
        InsufficientResource = 1100,
        Reclaimed = 1101,
    }

    public enum MediaCodecCryptoErrorType
    {
        NoKey = 1,
        KeyExpired = 2,
        ResourceBusy = 3,
        InsufficientOutputProtection = 4,
        SessionNotOpened = 5,
    }

    public class AudioAttributes : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            /// <summary>
            /// Both arguments are ignored here, whereas Android's builder stores them.
            /// </summary>
            public Builder SetUsage(AudioUsageKind usage) => this;
            public Builder SetContentType(AudioContentType contentType) => this;
            public AudioAttributes Build() => new AudioAttributes();
        }
    }

    /// <summary>
    /// A request for audio focus, of which the device here reads the gain and the listener.
    /// </summary>
    public class AudioFocusRequestClass : Java.Lang.Object
    {
        public AudioFocus FocusGain { get; private set; }
        public AudioManager.IOnAudioFocusChangeListener Listener { get; private set; }

        public class Builder : Java.Lang.Object
        {
            private readonly AudioFocusRequestClass request = new AudioFocusRequestClass();

            public Builder(AudioFocus focusGain) => request.FocusGain = focusGain;

            /// <summary>
            /// These three are ignored here, whereas Android's builder applies them to the request.
            /// </summary>
            public Builder SetAudioAttributes(AudioAttributes attributes) => this;
            public Builder SetAcceptsDelayedFocusGain(bool accepts) => this;
            public Builder SetWillPauseWhenDucked(bool pauses) => this;

            public Builder SetOnAudioFocusChangeListener(AudioManager.IOnAudioFocusChangeListener listener)
            {
                request.Listener = listener;
                return this;
            }

            /// <summary>
            /// Every call returns the same request object, whereas Android's Build makes a new one
            /// each time.
            /// </summary>
            public AudioFocusRequestClass Build() => request;
        }
    }

    /// <summary>
    /// Grants every focus request and tells the request's listener.
    /// </summary>
    public class AudioManager : Java.Lang.Object
    {
        public interface IOnAudioFocusChangeListener
        {
            void OnAudioFocusChange(AudioFocus focusChange);
        }

        public AudioFocusRequest RequestAudioFocus(AudioFocusRequestClass focusRequest) =>
            Grant(focusRequest.Listener, focusRequest.FocusGain);

        public AudioFocusRequest RequestAudioFocus(IOnAudioFocusChangeListener listener, Stream streamType, AudioFocus durationHint) =>
            Grant(listener, durationHint);

        private static AudioFocusRequest Grant(IOnAudioFocusChangeListener listener, AudioFocus focus)
        {
            // Android calls the listener only on later focus changes, not on a grant; this stub
            // calls it at once with the requested gain.
            listener?.OnAudioFocusChange(focus);
            return AudioFocusRequest.Granted;
        }
    }

    public class MediaCodec : Java.Lang.Object
    {
        public class CodecException : Java.Lang.IllegalStateException
        {
            public CodecException(MediaCodecErrorCode errorCode, string message = null) : base(message) => ErrorCode = errorCode;

            public MediaCodecErrorCode ErrorCode { get; }
        }

        public class CryptoException : Java.Lang.RuntimeException
        {
            public CryptoException(MediaCodecCryptoErrorType errorCode, string message = null) : base(message) => ErrorCode = errorCode;

            public MediaCodecCryptoErrorType ErrorCode { get; }
        }
    }

    public class NotProvisionedException : Java.Lang.Exception
    {
    }

    public class DeniedByServerException : Java.Lang.Exception
    {
    }
}
