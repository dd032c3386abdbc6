// Stand-in for ExoPlayer 2.8's binding: the player, which prepares its media source, selects
// tracks, requests DRM licences and keeps a playback clock, reporting to its listeners on the main
// thread. It decodes and renders nothing.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Com.Google.Android.Exoplayer2.Audio;
using Com.Google.Android.Exoplayer2.Drm;
using Com.Google.Android.Exoplayer2.Metadata;
using Com.Google.Android.Exoplayer2.Source;
using Com.Google.Android.Exoplayer2.Source.Dash.Manifest;
using Com.Google.Android.Exoplayer2.Trackselection;
using Com.Google.Android.Exoplayer2.Video;

namespace Com.Google.Android.Exoplayer2
{
    public static class C
    {
        public const long TimeUnset = long.MinValue + 1;
        public const int IndexUnset = -1;
        public const int AudioSessionIdUnset = 0;
        public const int TrackTypeAudio = 1;
        public const int TrackTypeVideo = 2;
        public const int TrackTypeText = 3;
        public const int TypeDash = 0;
        public const int TypeSs = 1;
        public const int TypeHls = 2;
        public const int TypeOther = 3;

        private static int lastAudioSessionId;

        public static Java.Util.UUID WidevineUuid { get; } = new Java.Util.UUID(new Guid("edef8ba9-79d6-4ace-a3c8-27dcd51d21ed"));
        public static Java.Util.UUID PlayreadyUuid { get; } = new Java.Util.UUID(new Guid("9a04f079-9840-4286-ab92-e65be0885f95"));

        /// <summary>
        /// The context is ignored and ids are counted up from 1, where ExoPlayer asks the device's
        /// AudioManager for a new session id.
        /// </summary>
        public static int GenerateAudioSessionIdV21(global::Android.Content.Context context) => Interlocked.Increment(ref lastAudioSessionId);
    }

    public static class Player
    {
        public const int StateIdle = 1;
        public const int StateBuffering = 2;
        public const int StateReady = 3;
        public const int StateEnded = 4;
        public const int DiscontinuityReasonSeek = 1;
    }

    /// <summary>
    /// ExoPlayer's listener has further callbacks, among them OnTimelineChanged, OnLoadingChanged
    /// and OnPlaybackParametersChanged, which this interface lacks.
    /// </summary>
    public interface IPlayerEventListener
    {
        void OnPlayerStateChanged(bool playWhenReady, int playbackState);
        void OnPlayerError(ExoPlaybackException error);
        void OnTracksChanged(TrackGroupArray trackGroups, TrackSelectionArray trackSelections);
        void OnPositionDiscontinuity(int reason);
    }

    public class PlaybackParameters : Java.Lang.Object
    {
    }

    public class Timeline : Java.Lang.Object
    {
    }

    public class DefaultRenderersFactory : Java.Lang.Object
    {
        public const int ExtensionRendererModeOff = 0;

        public DefaultRenderersFactory(global::Android.Content.Context context, IDrmSessionManager drmSessionManager, int extensionRendererMode)
        {
            DrmSessionManager = drmSessionManager;
        }

        public IDrmSessionManager DrmSessionManager { get; }
    }

    public static class ExoPlayerFactory
    {
        public static SimpleExoPlayer NewSimpleInstance(DefaultRenderersFactory renderersFactory, DefaultTrackSelector trackSelector) =>
            new SimpleExoPlayer(renderersFactory, trackSelector);
    }

    public class SimpleExoPlayer : Java.Lang.Object
    {
        private readonly DefaultRenderersFactory renderersFactory;
        private readonly DefaultTrackSelector trackSelector;
        /// <summary>
        /// Events are posted to the main looper, where ExoPlayer uses the looper of the thread that
        /// created the player.
        /// </summary>
        private readonly Handler handler = new Handler(Looper.MainLooper);
        private readonly List<IPlayerEventListener> listeners = new List<IPlayerEventListener>();
        private readonly List<IMetadataOutput> metadataOutputs = new List<IMetadataOutput>();
        private readonly Stopwatch clock = new Stopwatch();
        private readonly Stopwatch liveEdge = new Stopwatch();
        private readonly Timer endTimer;
        private IAudioRendererEventListener audioDebugListener;
        private IVideoRendererEventListener videoDebugListener;
        private List<TrackGroup> trackGroups;
        private DashManifest manifest;
        private long anchorPosition;
        private int state = Player.StateIdle;
        private bool playWhenReady;
        private bool released;

        internal SimpleExoPlayer(DefaultRenderersFactory renderersFactory, DefaultTrackSelector trackSelector)
        {
            this.renderersFactory = renderersFactory;
            this.trackSelector = trackSelector;
            trackSelector.Invalidated += () => handler.Post(SelectTracks);
            endTimer = new Timer(_ => handler.Post(CheckEnded), null, 50, 50);
        }

        public float Volume { get; set; } = 1;
        public int CurrentWindowIndex { get; private set; }
        public Java.Lang.Object CurrentManifest => manifest;
        public TrackSelectionArray CurrentTrackSelections { get; private set; }
        public int PlaybackState => state;

        public long Duration => manifest == null || manifest.Dynamic ? C.TimeUnset : manifest.DurationMs;

        public long CurrentPosition
        {
            get
            {
                long position = anchorPosition + (clock.IsRunning ? clock.ElapsedMilliseconds : 0);
                return manifest == null || manifest.DurationMs == C.TimeUnset ? position : Math.Min(position, manifest.DurationMs);
            }
        }

        /// <summary>
        /// The position plus the manifest's minimum buffer time, at most the duration.
        /// </summary>
        public long BufferedPosition
        {
            get
            {
                if (manifest == null)
                {
                    return 0;
                }

                long buffered = CurrentPosition + Math.Max(0, manifest.MinBufferTimeMs);
                return Duration == C.TimeUnset ? buffered : Math.Min(Duration, buffered);
            }
        }

        public bool PlayWhenReady
        {
            get => playWhenReady;
            set
            {
                // Falling behind the live window is found only here, when play is asked for in
                // Ready, and is reported as a player error; ExoPlayer raises
                // BehindLiveWindowException from the media source while it loads.
                if (value && state == Player.StateReady && IsBehindLiveWindow())
                {
                    Fail(new BehindLiveWindowException());
                    return;
                }

                playWhenReady = value;
                UpdateClock();
                // Listeners hear of the change only in Ready, and there even when the value is
                // unchanged; ExoPlayer reports a changed value in any state.
                if (state == Player.StateReady)
                {
                    Notify(l => l.OnPlayerStateChanged(value, state));
                }
            }
        }

        public void AddListener(IPlayerEventListener listener) => listeners.Add(listener);
        public void RemoveListener(IPlayerEventListener listener) => listeners.Remove(listener);
        public void AddMetadataOutput(IMetadataOutput output) => metadataOutputs.Add(output);
        public void RemoveMetadataOutput(IMetadataOutput output) => metadataOutputs.Remove(output);
        public void SetAudioDebugListener(IAudioRendererEventListener listener) => audioDebugListener = listener;
        public void SetVideoDebugListener(IVideoRendererEventListener listener) => videoDebugListener = listener;

        public void RemoveAudioDebugListener(IAudioRendererEventListener listener)
        {
            if (audioDebugListener == listener)
            {
                audioDebugListener = null;
            }
        }

        public void RemoveVideoDebugListener(IVideoRendererEventListener listener)
        {
            if (videoDebugListener == listener)
            {
                videoDebugListener = null;
            }
        }

        public void SeekTo(long positionMs) => SeekTo(CurrentWindowIndex, positionMs);

        public void SeekTo(int windowIndex, long positionMs)
        {
            CurrentWindowIndex = windowIndex;
            anchorPosition = positionMs;
            if (clock.IsRunning)
            {
                clock.Restart();
            }

            if (state == Player.StateEnded)
            {
                SetState(Player.StateReady);
            }

            Notify(l => l.OnPositionDiscontinuity(Player.DiscontinuityReasonSeek));
        }

        /// <summary>
        /// Reports Buffering, loads the source (and the licence of protected content) away from the
        /// main thread, then selects tracks and reports Ready, or reports the failure.
        /// </summary>
        public void Prepare(IMediaSource mediaSource, bool resetPosition, bool resetState)
        {
            // resetState is ignored, so the old manifest and tracks stay until the new source
            // loads, whereas ExoPlayer clears them at once.
            if (resetPosition)
            {
                CurrentWindowIndex = 0;
                anchorPosition = 0;
            }

            handler.Post(() =>
            {
                SetState(Player.StateBuffering);
                Task.Run(() =>
                {
                    try
                    {
                        var prepared = mediaSource.PrepareSource();
                        if (prepared.Manifest is DashManifest dashManifest && renderersFactory.DrmSessionManager != null)
                        {
                            renderersFactory.DrmSessionManager.AcquireSession(dashManifest.SchemeData);
                        }

                        handler.Post(() =>
                        {
                            manifest = prepared.Manifest as DashManifest;
                            trackGroups = prepared.Groups;
                            liveEdge.Restart();
                            SelectTracks();
                            SetState(Player.StateReady);
                        });
                    }
                    catch (Exception e)
                    {
                        handler.Post(() => Fail(e as Java.Lang.Throwable ?? new Java.Lang.RuntimeException(e.Message)));
                    }
                });
            });
        }

        public void Release()
        {
            released = true;
            endTimer.Dispose();
            clock.Stop();
        }

        private void Fail(Java.Lang.Throwable cause)
        {
            Notify(l => l.OnPlayerError(new ExoPlaybackException(cause)));
            SetState(Player.StateIdle);
        }

        /// <summary>
        /// A live position that the live edge, moving with the clock since the load, has left
        /// further behind than the manifest's time shift buffer.
        /// </summary>
        private bool IsBehindLiveWindow() =>
            manifest.Dynamic && manifest.TimeShiftBufferDepthMs != C.TimeUnset && liveEdge.ElapsedMilliseconds - CurrentPosition > manifest.TimeShiftBufferDepthMs;

        private void SelectTracks()
        {
            if (released || trackGroups == null)
            {
                return;
            }

            CurrentTrackSelections = trackSelector.SelectTracks(trackGroups);
            var selectedFormats = Enumerable.Range(0, CurrentTrackSelections.Length).Select(i => CurrentTrackSelections.Get(i)?.SelectedFormat).Where(f => f != null).ToList();
            selectedFormats.Where(f => f.TrackType == C.TrackTypeVideo).ToList().ForEach(f => videoDebugListener?.OnVideoInputFormatChanged(f));
            selectedFormats.Where(f => f.TrackType == C.TrackTypeAudio).ToList().ForEach(f => audioDebugListener?.OnAudioInputFormatChanged(f));
            var groups = new TrackGroupArray(trackGroups.ToArray());
            var selections = CurrentTrackSelections;
            Notify(l => l.OnTracksChanged(groups, selections));
        }

        private void SetState(int playbackState)
        {
            state = playbackState;
            UpdateClock();
            Notify(l => l.OnPlayerStateChanged(playWhenReady, playbackState));
        }

        /// <summary>
        /// The clock runs while the player is ready and meant to play.
        /// </summary>
        private void UpdateClock()
        {
            bool running = state == Player.StateReady && playWhenReady && !released;
            if (running != clock.IsRunning)
            {
                anchorPosition = CurrentPosition;
                if (running)
                {
                    clock.Restart();
                }
                else
                {
                    clock.Reset();
                }
            }
        }

        private void CheckEnded()
        {
            if (!released && clock.IsRunning && manifest.DurationMs != C.TimeUnset && CurrentPosition >= manifest.DurationMs)
            {
                SetState(Player.StateEnded);
            }
        }

        private void Notify(Action<IPlayerEventListener> action) =>
            handler.Post(() =>
            {
                if (!released)
                {
                    listeners.ToList().ForEach(action);
                }
            });
    }
}

namespace Com.Google.Android.Exoplayer2.Audio
{
    public interface IAudioRendererEventListener
    {
        void OnAudioInputFormatChanged(Format format);
    }
}

namespace Com.Google.Android.Exoplayer2.Video
{
    public interface IVideoRendererEventListener
    {
        void OnVideoInputFormatChanged(Format format);
    }
}

namespace Com.Google.Android.Exoplayer2.Metadata
{
    /// <summary>
    /// Gets the metadata of the stream; nothing here carries any.
    /// </summary>
    public interface IMetadataOutput
    {
    }
}

namespace Com.Google.Android.Exoplayer2.Util
{
    public static class MimeTypes
    {
        public const string ApplicationSubrip = "application/x-subrip";
    }

    public static class Util
    {
        public static int InferContentType(global::Android.Net.Uri uri) => InferContentType(uri.Path);

        public static int InferContentType(string fileName)
        {
            string name = fileName.ToLowerInvariant();
            // Smooth Streaming is recognised only by a name ending in .ism or .isml, while
            // ExoPlayer also accepts those endings followed by /manifest.
            return name.EndsWith(".mpd") ? C.TypeDash
                : name.EndsWith(".m3u8") ? C.TypeHls
                : name.EndsWith(".ism") || name.EndsWith(".isml") ? C.TypeSs
                : C.TypeOther;
        }
    }
}

namespace Com.Google.Android.Exoplayer2.UI
{
    [global::Android.Runtime.Register("com/google/android/exoplayer2/ui/PlayerView")]
    public class PlayerView : global::Android.Widget.FrameLayout
    {
        public PlayerView(global::Android.Content.Context context) : base(context) { }

        public bool UseController { get; set; } = true;
        public SimpleExoPlayer Player { get; set; }
    }
}
