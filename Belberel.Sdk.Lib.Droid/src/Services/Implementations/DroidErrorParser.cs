/*
 * Turns playback exceptions into PlaybackError values that carry a numeric code, a localized
 * message and a flag asking for playback to be reinitialized. Parse accepts only Java exceptions.
 * GetErrorCode picks a code by checking the exception and its cause in a fixed order, and three
 * helpers refine DRM, crypto and codec failures by the Android API level read at construction. A
 * code comes from a type table, a fixed value or an HTTP response code. A parser instance keeps a
 * count of session-not-opened retries across calls.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Media;
using Android.Net;
using Dordenor.Sdk.Abstractions.Services;
using Belberel.Sdk.Abstractions.Data;
using Belberel.Sdk.Abstractions.Services;
using Dordenor.Sdk.Log;
using Android.OS;
using Belberel.Sdk.Lib.Droid.Infrastructure;
using Android.Runtime;
using Com.Google.Android.Exoplayer2;
using Com.Google.Android.Exoplayer2.Mediacodec;
using Java.IO;
using Java.Net;
using Com.Google.Android.Exoplayer2.Upstream;
using Com.Google.Android.Exoplayer2.Source;
using Com.Google.Android.Exoplayer2.Util;
using Com.Google.Android.Exoplayer2.Drm;
using Com.Google.Android.Exoplayer2.Audio;

namespace Belberel.Sdk.Lib.Droid.Services.Implementations
{
    [Preserve(AllMembers = true)]
    public class DroidErrorParser : IErrorParser
    {
        #region fields
        /// <summary>
        /// Counts the code-164 errors that have asked for reinitialization. The count only
        /// increases, so one instance grants at most RenewDrmAttemptsLimit such requests.
        /// </summary>
        private int renewDrmAttemptsCounter;
        private const int RenewDrmAttemptsLimit = 3;

        private readonly IStringsService stringsService;
        /// <summary>
        /// The API level is read once in the constructor and used by the helpers.
        /// </summary>
        private readonly BuildVersionCodes SDK_INT;

        /// <summary>
        /// Fallback codes keyed by exact exception type, so a subclass of a listed type does not
        /// match. Network failures map to 503 and 408, and media failures to codes 121 through 143.
        /// </summary>
        private readonly Dictionary<Type, int> errorCodes = new Dictionary<Type, int>
        {
            { typeof(UnknownHostException), 503 },
            { typeof(SocketTimeoutException), 408 },

            // Android Media Errors
            { typeof(MediaCodecRenderer.DecoderInitializationException), 143 },
            { typeof(FileNotFoundException), 121 },
            { typeof(MalformedURLException), 122 },
            { typeof(ParserException), 123},
            { typeof(ExoPlaybackException), 124 },
            { typeof(AudioSinkInitializationException), 125 },
            { typeof(AudioSinkWriteException), 126 },
            { typeof(DefaultAudioSink.InvalidAudioTrackTimestampException), 127 },
            { typeof(KeysExpiredException), 128 },
            { typeof(Android.Media.NotProvisionedException), 129 },
            { typeof(Android.Media.DeniedByServerException), 130 },
            { typeof(BehindLiveWindowException), 131 },
            { typeof(UnrecognizedInputFormatException), 132 },
            { typeof(UnsupportedEncodingException), 133 },
            { typeof(MissingFieldException), 134 },
            { typeof(Cache.CacheDataSink.CacheDataSinkException), 135 },
            { typeof(AssetDataSource.AssetDataSourceException), 136 },
            { typeof(ContentDataSource.ContentDataSourceException), 137 },
            { typeof(FileDataSource.FileDataSourceException), 138 },
            { typeof(Loader.UnexpectedLoaderException), 139 },
            { typeof(PriorityTaskManager.PriorityTooLowException), 140 },
            { typeof(UdpDataSource.UdpDataSourceException), 141 },
            { typeof(MediaCodecUtil.DecoderQueryException), 142 },
        };
        #endregion

        #region constructor
        public DroidErrorParser(IStringsService stringsService)
        {
            this.stringsService = stringsService;
            SDK_INT = Build.VERSION.SdkInt;
        }
        #endregion

        #region methods
        public PlaybackError Parse(object e)
        {
            PlaybackError error = new PlaybackError();

            // Anything that is not a Java exception returns an empty PlaybackError with no code.
            if (!(e is Java.Lang.Exception exoPlayerError))
            {
                return error;
            }

            int errorCode = GetErrorCode(exoPlayerError);
            // 131 is the code the table assigns to BehindLiveWindowException.
            bool shouldReinitializePlayback = errorCode == 131;
            // A session-not-opened crypto error (164) asks for reinitialization while fewer than
            // three have already done so. The fourth such error and every later one get false.
            if (errorCode == 164 && renewDrmAttemptsCounter < RenewDrmAttemptsLimit)
            {
                renewDrmAttemptsCounter++;
                shouldReinitializePlayback = true;
            }

            // Provide a filtered string message.
            String errorString = $"{stringsService.Format($"sdk.exoError{errorCode}")} (-{Java.Lang.Integer.ToString(errorCode)})";

            // The default message looks up "sdk.exoError" followed by the code and appends the
            // negated code; for example, code 131 gives the "sdk.exoError131" string followed by "
            // (-131)". A host-unreachable error (503) or a connection error (198) replaces it with
            // a dedicated string.
            if (errorCode == 503)
            {
                errorString = stringsService.Format("sdk.http503");
            }
            else if (errorCode == 198)
            {
                errorString = stringsService.Format("sdk.noInternetConnection");
            }
            error.Code = errorCode;
            error.Exception = exoPlayerError;
            // A null message becomes an empty string.
            error.Message = errorString ?? string.Empty;
            error.ShouldReinitializePlayback = shouldReinitializePlayback;
            return error;
        }

        /// <summary>
        /// Returns the code of the first rule that matches, so the order of the checks matters. The
        /// checks alternate between the exception itself and its cause, and a result of 0 means no
        /// rule applied.
        /// </summary>
        int GetErrorCode(Java.Lang.Exception e)
        {
            int errorCode = 0;
            // This message test runs before any type test, so it takes precedence over every other
            // rule.
            if (e.Message?.Contains("Unable to connect") ?? false)
            {
                return 198;
            }
            else if (e is Com.Google.Android.Exoplayer2.Drm.UnsupportedDrmException)
            {
                errorCode = HandleUnsupportedDrmException(e as Com.Google.Android.Exoplayer2.Drm.UnsupportedDrmException);
            }
            else if (e is Android.Media.MediaCodec.CodecException)
            {
                errorCode = HandleCodecException(e as Android.Media.MediaCodec.CodecException);
            }
            else if (e.Cause is Android.Media.MediaCodec.CryptoException)
            {
                errorCode = HandleCryptoException(e.Cause as Android.Media.MediaCodec.CryptoException);
            }
            else if (e.Cause is Com.Google.Android.Exoplayer2.Upstream.HttpDataSourceInvalidResponseCodeException)
            {
                var message = e.Cause.LocalizedMessage;
                try
                {
                    message.Replace("[^0-9]+", "");
                    errorCode = 156;
                }
                catch (Java.Lang.Exception)
                {
                    errorCode = 156;
                }
            }
            else if (e.Cause is Java.Lang.IllegalStateException)
            {
                // An IllegalStateException cause gives 151 when it carries a message and 152 when
                // it does not.
                if (e.Cause.Message != null)
                {
                    errorCode = 151;
                }
                else
                {
                    errorCode = 152;
                }
            }
            else if (e.Cause is Android.Media.MediaCodec.CodecException)
            {
                errorCode = HandleCodecException(e.Cause as Android.Media.MediaCodec.CodecException);
            }
            else if (e is Com.Google.Android.Exoplayer2.Upstream.HttpDataSourceInvalidResponseCodeException)
            {
                // Here the code is the HTTP status itself, for example 404, rather than a code
                // from the table. A cause of this type was already mapped to 156 above.
                errorCode = (e as Com.Google.Android.Exoplayer2.Upstream.HttpDataSourceInvalidResponseCodeException).ResponseCode;
            }
            else
            {
                // When there is a cause, only the cause's type is looked up, and the outer
                // exception's own type is not tried.
                if (e.Cause != null)
                {
                    errorCodes.TryGetValue(e.Cause.GetType(), out errorCode);
                }
                else
                {
                    errorCodes.TryGetValue(e.GetType(), out errorCode);
                }
            }

            // if none matched
            if (errorCode == 0)
            {
                // Any exception that no rule or table entry matched is reported as 199.
                errorCode = 199;
            }

            return errorCode;
        }

        /// <summary>
        /// Below API 18 every such exception gives 168. Otherwise an unsupported scheme gives the
        /// IPlayerErrorCode.DrmSchemeUnsupported value, and every other reason gives 167.
        /// </summary>
        private int HandleUnsupportedDrmException(Com.Google.Android.Exoplayer2.Drm.UnsupportedDrmException unsupportedDrmException)
        {
            if (SDK_INT < BuildVersionCodes.JellyBeanMr2)
            {
                return 168;
            }
            else if (unsupportedDrmException.Reason == UnsupportedDrmException.ReasonUnsupportedScheme)
            {
                return IPlayerErrorCode.DrmSchemeUnsupported;
            }
            else
            {
                return 167;
            }
        }

        private int HandleCryptoException(Android.Media.MediaCodec.CryptoException cryptoException)
        {
            // The per-reason codes apply only above API 16; older devices and unlisted reasons get
            // 165. SessionNotOpened maps to 164, the code that Parse may retry.
            if (SDK_INT > BuildVersionCodes.JellyBean)
            {
                switch (cryptoException.ErrorCode)
                {
                    case MediaCodecCryptoErrorType.InsufficientOutputProtection:
                        return 160;
                    case MediaCodecCryptoErrorType.KeyExpired:
                        return 161;
                    case MediaCodecCryptoErrorType.NoKey:
                        return 162;
                    case MediaCodecCryptoErrorType.ResourceBusy:
                        return 163;
                    case MediaCodecCryptoErrorType.SessionNotOpened:
                        return 164;
                    default:
                        return 165;
                }
            }
            else
            {
                return 165;
            }
        }

        private int HandleCodecException(Android.Media.MediaCodec.CodecException codecException)
        {
            // Codec error codes are read only on API 23 (M) and later. Insufficient resources give
            // 153 and a reclaimed codec gives 154; any other reason, or an older device, gives
            // 155.
            if (SDK_INT >= BuildVersionCodes.M)
            {
                switch (codecException.ErrorCode)
                {
                    case MediaCodecErrorCode.InsufficientResource:
                        return 153;
                    case MediaCodecErrorCode.Reclaimed:
                        return 154;
                    default:
                        return 155;
                }
            }
            else
            {
                return 155;
            }
        }

        #endregion
    }
}
