/*
 * Drives ExoPlayer playback of DASH streams, optionally DRM-protected and with external SubRip
 * subtitles, behind the IPlayerLogic interface, and reports player events back to the lazily
 * resolved player controller. PlayAsync or PlayDrmAsync records the URL, start position, live flag
 * and DRM settings, then InitializePlayer builds the player, track selector, logger and handler
 * once and SetPlayList prepares the media source. ReleasePlayer tears the player down while saving
 * the play/pause flag and resume position, which the next InitializePlayer restores through
 * SetPlayList. Player errors either end a playlist item, rebuild the player, or go to the error
 * handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Text;
using Android.Views;
using Dordenor.Sdk.Abstractions.Data;
using Belberel.Sdk.Abstractions.Controllers;
using Belberel.Sdk.Abstractions.Data;
using Belberel.Sdk.Abstractions.Infrastructure;
using Belberel.Sdk.Abstractions.Services;
using Belberel.Sdk.Lib.Droid.Exoplayer2;
using Belberel.Sdk.Lib.Droid.Services;
using Java.Net;
using Dordenor.Video.Contracts;
using Com.Google.Android.Exoplayer2;
using Com.Google.Android.Exoplayer2.Audio;
using Com.Google.Android.Exoplayer2.Drm;
using Com.Google.Android.Exoplayer2.Metadata;
using Com.Google.Android.Exoplayer2.Source;
using Com.Google.Android.Exoplayer2.Source.Dash;
using Com.Google.Android.Exoplayer2.Source.Dash.Manifest;
using Com.Google.Android.Exoplayer2.Trackselection;
using Com.Google.Android.Exoplayer2.Upstream;
using Com.Google.Android.Exoplayer2.Util;
using Com.Google.Android.Exoplayer2.Video;
using Java.Lang;
using Java.Util;
using Belberel.Sdk.Abstractions.Models;
using Plugin.CurrentActivity;

namespace Belberel.Sdk.Lib.Droid.Infrastructure
{
    /// <summary>
    /// Acts as its own ExoPlayer event listener, so ExoPlayer callbacks such as
    /// OnPlayerStateChanged and OnTracksChanged are translated here into controller notifications.
    /// </summary>
    public class DroidPlayerLogic : Java.Lang.Object, IPlayerEventListener, IPlayerLogic
    {
        /// <summary>
        /// Shared by every instance; it feeds both the adaptive track selection and the data source
        /// factories built with a bandwidth meter.
        /// </summary>
        private static readonly DefaultBandwidthMeter bandwidthMeter = new DefaultBandwidthMeter();
        /// <summary>
        /// Fallback in seconds, returned by GetSuggestedPresentationDelay when the manifest gives
        /// no delay.
        /// </summary>
        private static readonly int defaultPresentationDelay = 25;
        /// <summary>
        /// Installed as the process-wide default cookie handler by the constructor, so every
        /// instance and all Java networking share one cookie store.
        /// </summary>
        private static readonly CookieManager defaultCookieManager = new CookieManager();

        /// <summary>
        /// Created once on the main looper by InitializeMainHandler and kept across player
        /// rebuilds.
        /// </summary>
        private Handler mainHandler;
        private DroidEventLogger eventLogger;

        private Com.Google.Android.Exoplayer2.UI.PlayerView playerView;

        private readonly DataSourceFactoryUtil dataSourceFactoryUtil;
        private readonly IDataSourceFactory mediaDataSourceFactory;

        private SimpleExoPlayer player;
        private DefaultTrackSelector trackSelector;

        private TrackSelectionHelper trackSelectionHelper;
        /// <summary>
        /// Set when a player error is handled and cleared once SetPlayList prepares a source again;
        /// while set, position discontinuities refresh the resume position.
        /// </summary>
        private bool inErrorState;
        /// <summary>
        /// Decides PlayWhenReady on the next build; ReleasePlayer copies the released player's flag
        /// here so a rebuilt player keeps the play or pause state.
        /// </summary>
        private bool shouldAutoPlay;
        /// <summary>
        /// Together with resumePosition this is the saved resume point in milliseconds;
        /// C.IndexUnset means there is nothing to resume.
        /// </summary>
        private int resumeWindow;
        private long resumePosition;
        /// <summary>
        /// Null until Mute has seen a volume above zero.
        /// </summary>
        private float? volumeBeforeMute;

        private string videoUrl;
        private string customData;
        private string licenseUrl;
        private UUID drmSchemeUuid;
        /// <summary>
        /// Start position in milliseconds, used once by SetPlayList and then reset to 0.
        /// </summary>
        private long initialPlayerPosition;
        /// <summary>
        /// Reset by PlayAsync so OnTracksChanged reports tracks to the controller only once per
        /// started stream.
        /// </summary>
        private bool areTracksLoaded;

        /// <summary>
        /// Pairs of subtitle URL and display name, merged into the DASH source by BuildMediaSource.
        /// </summary>
        private List<Tuple<string, string>> subtitlesInfo;
        /// <summary>
        /// Makes OnReadyToPlay fire once per player instance; ReleasePlayer clears it.
        /// </summary>
        private bool isReadyToPlay;
        /// <summary>
        /// Decides whether the end of the stream is reported as Ended and whether the resume
        /// position is shifted by the paused time.
        /// </summary>
        private bool isLive;

        private readonly Lazy<IPlayerController> lazyPlayerController;
        private readonly IPlayerErrorHandler playerErrorHandler;
        private readonly ITrackersManager trackersManager;
        private readonly IDroidPlayerViewLayer droidPlayerViewLayer;
        private readonly IErrorParser errorParser;
        private readonly IExoPlayerViewProvider exoPlayerViewProvider;
        private readonly AudioManager.IOnAudioFocusChangeListener onAudioFocusChangeListener;
        private readonly AudioManager audioManager;

        /// <summary>
        /// Stamped whenever the resume position is saved; default(DateTimeOffset) means no pause is
        /// pending.
        /// </summary>
        private DateTimeOffset timeWhenPaused;

        /// <summary>
        /// Resolved on first use, so the controller is only built when a notification is actually
        /// sent.
        /// </summary>
        private IPlayerController PlayerController => lazyPlayerController.Value;

        public bool IsPlaying { get; set; }
        public PlaybackData PlaybackData { get; set; }

        public DroidPlayerLogic(
            AppSettings appSettings,
            IDroidPlayerViewLayer droidPlayerViewLayer,
            IPlayerErrorHandler playerErrorHandler,
            Lazy<IPlayerController> lazyPlayerController,
            ITrackersManager trackersManager,
            IErrorParser errorParser,
            IExoPlayerViewProvider exoPlayerViewProvider,
            AudioManager.IOnAudioFocusChangeListener onAudioFocusChangeListener)
        {
            this.lazyPlayerController = lazyPlayerController;
            this.playerErrorHandler = playerErrorHandler;
            this.trackersManager = trackersManager;
            this.droidPlayerViewLayer = droidPlayerViewLayer;
            this.errorParser = errorParser;
            this.exoPlayerViewProvider = exoPlayerViewProvider;
            this.onAudioFocusChangeListener = onAudioFocusChangeListener;
            // A null app name is replaced before the data source helper is built from the current
            // activity's context.
            dataSourceFactoryUtil = new DataSourceFactoryUtil(appSettings.AppName ?? string.Empty, CrossCurrentActivity.Current.Activity.BaseContext);
            shouldAutoPlay = true;
            ClearResumePosition();
            // Built with the shared bandwidth meter and reused for DASH chunks and external
            // subtitle files.
            mediaDataSourceFactory = BuildDataSourceFactory(true);
            if (CookieHandler.Default != defaultCookieManager)
            {
                CookieHandler.Default = defaultCookieManager;
            }

            // Can be null if the cast fails, in which case GetAudioFocus does nothing.
            audioManager = (CrossCurrentActivity.Current.Activity.GetSystemService(Context.AudioService) as AudioManager);
        }

        static DroidPlayerLogic()
        {
            // Cookies are accepted only from the server that the request went to.
            defaultCookieManager.SetCookiePolicy(CookiePolicy.AcceptOriginalServer);
        }

        /// <summary>
        /// Fetches the ExoPlayer view, turns off its built-in controller, gives it focus and hands
        /// it to the layer with a relayout request; it returns null when the provider has no view.
        /// </summary>
        public IPlayerViewLayer GetStreamLayer()
        {
            playerView = exoPlayerViewProvider.GetExoPlayerView();
            if (playerView == null)
            {
                return null;
            }

            playerView.UseController = false;
            playerView.RequestFocus();
            playerView.SetClipChildren(false);
            droidPlayerViewLayer.LayerView = playerView;
            droidPlayerViewLayer.Relayout = true;
            return droidPlayerViewLayer;
        }

        /// <summary>
        /// Takes seconds and seeks in milliseconds, so 12 becomes 12000.
        /// </summary>
        public void Seek(long time)
        {
            player?.SeekTo(time * 1000);
        }

        /// <summary>
        /// Tells the controller playback stopped before the player is released, exactly as
        /// StopAsync does.
        /// </summary>
        public async Task DestroyAsync()
        {
            await PlayerController.OnPlayerStateChangedAsync(PlayerState.Stopped);
            ReleasePlayer();
        }

        /// <summary>
        /// Returns whole seconds, or 0 when there is no player or the position is unset.
        /// </summary>
        public long GetBufferedProgress()
        {
            if (player == null)
            {
                return 0;
            }

            return ConvertToSeconds(player.BufferedPosition);
        }

        public long GetDuration()
        {
            if (player == null)
            {
                return 0;
            }

            return ConvertToSeconds(player.Duration);
        }

        public void Mute()
        {
            if (player == null)
            {
                return;
            }

            // The volume is saved so that Unmute can restore it, but not while muted, so a second
            // Mute keeps it. Unmute does nothing until Mute has stored a value.
            if (player.Volume > 0)
            {
                volumeBeforeMute = player.Volume;
            }

            player.Volume = 0;
        }

        public void Unmute()
        {
            if (player == null || !volumeBeforeMute.HasValue)
            {
                return;
            }

            player.Volume = volumeBeforeMute.Value;
        }

        /// <summary>
        /// Integer division of the millisecond position; 4999 ms gives 4 s, and no player gives 0.
        /// </summary>
        public long GetProgress()
        {
            return player?.CurrentPosition / 1000 ?? 0;
        }

        /// <summary>
        /// Unlike GetProgress, goes through ConvertToSeconds, so an unset position yields 0.
        /// </summary>
        public long GetProgressForLive()
        {
            if (player == null)
            {
                return 0;
            }

            return ConvertToSeconds(player.CurrentPosition);
        }

        /// <summary>
        /// Uses the DASH manifest's suggested delay in seconds when present, for example 30000 ms
        /// gives 30; otherwise the 25-second default.
        /// </summary>
        public long GetSuggestedPresentationDelay()
        {
            long suggestedPresentationDelay = defaultPresentationDelay;
            if (player?.CurrentManifest is DashManifest dashManifest &&
                dashManifest.SuggestedPresentationDelayMs != C.TimeUnset)
            {
                suggestedPresentationDelay = ConvertToSeconds(dashManifest.SuggestedPresentationDelayMs);
            }

            return suggestedPresentationDelay;
        }

        /// <summary>
        /// Maps C.TimeUnset to 0 and truncates milliseconds to whole seconds, so 1999 gives 1.
        /// </summary>
        private long ConvertToSeconds(long time)
        {
            if (time == C.TimeUnset)
            {
                return 0;
            }

            return time / 1000;
        }

        /// <summary>
        /// The helper exists only between InitializePlayer and ReleasePlayer, as for the other
        /// track selection methods below.
        /// </summary>
        public void HideSubtitles()
        {
            trackSelectionHelper.HideSubtitles();
        }

        /// <summary>
        /// Resets per-stream state, works out whether the stream is live, tears down any current
        /// player and builds a new one that starts playing.
        /// </summary>
        public async Task PlayAsync(string url, StreamType streamType, TimeSpan? startPosition)
        {
            areTracksLoaded = false;
            videoUrl = url;
            // Seconds are rounded to a whole number before conversion to milliseconds, so 90.6 s
            // gives 91000 ms; no start position gives 0.
            initialPlayerPosition = System.Convert.ToInt64(startPosition?.TotalSeconds ?? 0) * 1000;
            isLive = await CheckIsLiveAsync(streamType, url);
            if (player != null)
            {
                // Releasing saves a resume position, so it is cleared afterwards to keep the old
                // stream's position out of the new one.
                await StopAsync();
                ClearResumePosition();
            }

            // Set after StopAsync, because ReleasePlayer overwrites this flag with the old
            // player's state.
            shouldAutoPlay = true;
            InitializePlayer();
        }

        /// <summary>
        /// Stores the DRM scheme, license URL and custom data for SetDrmSessionManager, then starts
        /// playback like PlayAsync; an unsupported DrmSystemType throws before anything is stored.
        /// </summary>
        public async Task PlayDrmAsync(
            string url,
            DrmSystemType type,
            string videoLicenseUrl,
            string videoCustomData,
            StreamType streamType,
            TimeSpan? startPosition)
        {
            drmSchemeUuid = GetDrmSchemeUuid(type);
            licenseUrl = videoLicenseUrl;
            customData = videoCustomData;
            await PlayAsync(url, streamType, startPosition);
        }

        /// <summary>
        /// PlayWhenReady is changed on the UI thread, and the player is checked again there because
        /// it may have been released in between.
        /// </summary>
        public void Pause()
        {
            if (player == null)
            {
                return;
            }

            CrossCurrentActivity.Current.Activity.RunOnUiThread(() => { if (player != null) { player.PlayWhenReady = false; } });
        }

        public void Resume()
        {
            if (player == null)
            {
                return;
            }

            CrossCurrentActivity.Current.Activity.RunOnUiThread(() => { if (player != null) { player.PlayWhenReady = true; } });
        }

        public void SelectAudioTrack(int index)
        {
            trackSelectionHelper.SelectAudio(index);
        }

        public void SelectAutomaticQuality()
        {
            trackSelectionHelper.SelectAutomaticQuality();
        }

        public void SelectQuality(int index)
        {
            trackSelectionHelper.SelectQuality(index);
        }

        public void SelectSubtitles(int index)
        {
            trackSelectionHelper.SelectSubtitles(index);
        }

        /// <summary>
        /// Keeps only subtitle tracks with a URL; if none qualify, the earlier list stays. The list
        /// is used the next time a media source is built.
        /// </summary>
        public void SetExternalSubtitlesSource(IEnumerable<MediaTrackResult> mediaTracks)
        {
            var externalSubtitles = mediaTracks.Where(t => t.Type == MediaTrackType.Subtitle && !string.IsNullOrWhiteSpace(t.Url));
            if (externalSubtitles != null && externalSubtitles.Any())
            {
                subtitlesInfo = externalSubtitles.Select(t => new Tuple<string, string>(t.Url, t.DisplayName)).ToList();
            }
        }

        /// <summary>
        /// Rounds the float seconds to a whole number, so 7.6 seeks to 8000 ms.
        /// </summary>
        public void SetProgress(float time)
        {
            player?.SeekTo(System.Convert.ToInt64(time) * 1000);
        }

        public async Task StopAsync()
        {
            await PlayerController.OnPlayerStateChangedAsync(PlayerState.Stopped);
            ReleasePlayer();
        }

        public void OnSizeChanged(string currentPlayerState)
        {
        }

        /// <summary>
        /// Reports Paused and releases the player; the resume position and pause time saved by
        /// ReleasePlayer let OnResumeAsync continue from there.
        /// </summary>
        public async Task OnSleepAsync()
        {
            await PlayerController.OnPlayerStateChangedAsync(PlayerState.Paused);
            ReleasePlayer();
        }

        /// <summary>
        /// Rebuilds the player and prepares the last URL, which seeks to the saved resume position.
        /// </summary>
        public async Task OnResumeAsync()
        {
            InitializePlayer();
            await Task.FromResult(0);
        }

        #region IPlayerEventListener implementation

        public void OnLoadingChanged(bool isLoading)
        {
        }

        public void OnPlaybackParametersChanged(PlaybackParameters playbackParameters)
        {
        }

        public void OnPlayerError(ExoPlaybackException e)
        {
            // Passes the underlying cause rather than the ExoPlayer wrapper, since the error
            // parser and the playlist check look at the specific exception type.
            HandlePlayerError((Java.Lang.Exception)e.Cause);
        }

        /// <summary>
        /// Maps ExoPlayer states to controller states: buffering to Buffering, ended to Ended only
        /// for non-live streams, idle to no notification, and ready to Playing or Paused depending
        /// on playWhenReady. This is async void, so the controller call is not awaited by
        /// ExoPlayer.
        /// </summary>
        public async void OnPlayerStateChanged(bool playWhenReady, int playbackState)
        {
            PlayerState? stateToChangeTo = null;
            switch (playbackState)
            {
                case Player.StateBuffering:
                    stateToChangeTo = PlayerState.Buffering;
                    break;

                case Player.StateEnded:
                    IsPlaying = false;
                    if (!isLive)
                    {
                        stateToChangeTo = PlayerState.Ended;
                    }

                    break;

                case Player.StateIdle:
                    IsPlaying = false;
                    break;

                case Player.StateReady:
                    if (!isReadyToPlay)
                    {
                        // Sent once per player instance, on the first ready state.
                        PlayerController.OnReadyToPlay();
                        isReadyToPlay = true;
                    }

                    IsPlaying = playWhenReady;
                    stateToChangeTo = playWhenReady ? PlayerState.Playing : PlayerState.Paused;
                    break;
            }

            if (stateToChangeTo != null)
            {
                await PlayerController.OnPlayerStateChangedAsync(stateToChangeTo.Value);
            }
        }

        /// <summary>
        /// While an error is being handled, each position jump refreshes the saved resume point.
        /// </summary>
        public void OnPositionDiscontinuity(int position)
        {
            if (inErrorState)
            {
                UpdateResumePosition();
            }
        }

        public void OnRepeatModeChanged(int repeatMode)
        {
        }

        public void OnTimelineChanged(Timeline timeline, Java.Lang.Object manifest)
        {
        }

        /// <summary>
        /// Runs once per stream, on the first track change with a selector, and sends text, audio
        /// and video track lists to the controller; a missing list becomes an empty sequence.
        /// </summary>
        public void OnTracksChanged(TrackGroupArray trackGroups, TrackSelectionArray trackSelections)
        {
            if (areTracksLoaded || trackSelector == null)
            {
                return;
            }

            areTracksLoaded = true;

            var mappedTrackInfo = trackSelector.CurrentMappedTrackInfo;
            var tracks = trackSelectionHelper.RetrieveTracks(mappedTrackInfo);

            PlayerController.OnTracksLoaded(
                tracks[C.TrackTypeText]?.Select(t => t.TrackName).ToList() ?? Enumerable.Empty<string>(),
                tracks[C.TrackTypeAudio]?.Select(a => a.TrackName).ToList() ?? Enumerable.Empty<string>(),
                tracks[C.TrackTypeVideo]?.Select(q => q.AdditionalData as QualityModel).ToList() ?? Enumerable.Empty<QualityModel>());
        }

        public void OnSeekProcessed()
        {
        }

        public void OnShuffleModeEnabledChanged(bool shuffleModeEnabled)
        {
        }

        public void OnTimelineChanged(Timeline timeline, Java.Lang.Object manifest, int reason)
        {
        }

        #endregion IPlayerEventListener implementation

        /// <summary>
        /// DASH is loaded and asked whether its manifest describes a live stream; HLS is always
        /// treated as live and every other type as not live.
        /// </summary>
        private async Task<bool> CheckIsLiveAsync(StreamType streamType, string url)
        {
            if (streamType == StreamType.Dash)
            {
                DashManifestHandler dashManifestHandler = new DashManifestHandler();
                await dashManifestHandler.LoadManifestAsync(url);
                return dashManifestHandler.IsLive;
            }

            return streamType == StreamType.Hls;
        }

        /// <summary>
        /// Only PlayReady and Widevine map to a scheme UUID; any other value throws.
        /// </summary>
        private UUID GetDrmSchemeUuid(DrmSystemType type)
        {
            switch (type)
            {
                case DrmSystemType.Playready:
                    return C.PlayreadyUuid;

                case DrmSystemType.Widevine:
                    return C.WidevineUuid;
            }

            throw new IllegalStateException("Unsupported type: " + type);
        }

        /// <summary>
        /// Marks the error state, then picks one of three outcomes: end the current playlist item,
        /// rebuild the player, or pass the error to the error handler and mark playback stopped.
        /// </summary>
        private void HandlePlayerError(Java.Lang.Exception e)
        {
            PlaybackError playerError = errorParser.Parse(e);
            inErrorState = true;

            // In playlist mode, an end-of-file or parser error on a stream other than the default
            // item is reported as Ended, so the controller can move on instead of treating it as a
            // failure.
            if ((PlaybackData?.IsPlaylistModeEnabled ?? false) &&
                !string.IsNullOrWhiteSpace(PlaybackData.DefaultPlaybackItem?.StreamUrl) &&
                videoUrl != PlaybackData.DefaultPlaybackItem?.StreamUrl &&
                (e is Java.IO.EOFException || e is ParserException))
            {
                // The state change is started without being awaited.
                PlayerController.OnPlayerStateChangedAsync(PlayerState.Ended);
                return;
            }

            // The failed player is released and dropped, so InitializePlayer builds a fresh one
            // instead of reusing it. An unsupported DRM scheme also discards the resume position,
            // so playback restarts from the beginning.
            if (playerError.ShouldReinitializePlayback)
            {
                player?.RemoveListener(this);
                player?.Release();
                player = null;
                if (playerError.Code == IPlayerErrorCode.DrmSchemeUnsupported)
                {
                    ClearResumePosition();
                }

                InitializePlayer();
                return;
            }

            playerErrorHandler.HandleErrorAsync(Belberel.Sdk.Abstractions.Data.PlayerError.Exoplayer, playerError);
            IsPlaying = false;
        }

        /// <summary>
        /// Requests audio focus on every call, builds the player and its listeners only when none
        /// exists, and always prepares the current URL. On TV devices audio tunneling is enabled
        /// once the track selector exists.
        /// </summary>
        private void InitializePlayer()
        {
            GetAudioFocus();
            if (player == null)
            {
                ITrackSelectionFactory videoTrackSelectionFactory = new AdaptiveTrackSelection.Factory(bandwidthMeter);
                trackSelector = new DefaultTrackSelector(videoTrackSelectionFactory);
                if (Plugin.DeviceInfo.CrossDeviceInfo.Current.Idiom == Plugin.DeviceInfo.Abstractions.Idiom.TV)
                {
                    EnableAudioTunneling();
                }

                // Created before the DRM session manager, which is given this logger as its event
                // listener.
                eventLogger = new DroidEventLogger(trackSelector);
                IDrmSessionManager drmSessionManager = SetDrmSessionManager();
                DefaultRenderersFactory renderersFactory = new DefaultRenderersFactory(CrossCurrentActivity.Current.Activity.BaseContext, drmSessionManager, DefaultRenderersFactory.ExtensionRendererModeOff);
                player = ExoPlayerFactory.NewSimpleInstance(renderersFactory, trackSelector);

                player.AddListener(this);
                player.AddListener(eventLogger);
                player.AddMetadataOutput(eventLogger);

                player.SetAudioDebugListener(eventLogger);
                player.SetVideoDebugListener(eventLogger);

                if (droidPlayerViewLayer.LayerView == null)
                {
                    GetStreamLayer();
                }

                // The post below needs the main-thread handler, and the view is attached on that
                // thread.
                InitializeMainHandler();

                mainHandler.Post(() =>
               {
                   playerView.Player = player;
                   player.PlayWhenReady = shouldAutoPlay;
               });

                trackersManager.Player = player;
                trackersManager.HandlePlayerInitialized();
                // A new helper is bound to each new player and selector, since both are replaced
                // on every rebuild.
                trackSelectionHelper = new TrackSelectionHelper(player, trackSelector);
            }

            SetPlayList();
        }

        /// <summary>
        /// Creates the handler on the UI thread and blocks the caller on the semaphore until it
        /// exists. When called from the UI thread, RunOnUiThread runs the action at once and the
        /// wait returns immediately.
        /// </summary>
        private void InitializeMainHandler()
        {
            if (mainHandler != null)
            {
                return;
            }

            using (var mainThreadSemaphore = new SemaphoreSlim(0, 1))
            {
                CrossCurrentActivity.Current.Activity.RunOnUiThread(() =>
                {
                    mainHandler = new Handler(Looper.MainLooper);
                    mainThreadSemaphore.Release();
                });

                mainThreadSemaphore.Wait();
            }
        }

        private void GetAudioFocus()
        {
            if (audioManager == null || onAudioFocusChangeListener == null)
            {
                return;
            }

            // From Android 8.0 focus is requested with an AudioFocusRequest for movie playback
            // that accepts delayed gain and pauses on ducking; older versions use the stream-based
            // request.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                AudioAttributes playbackAttributes = new AudioAttributes.Builder()
                    .SetUsage(AudioUsageKind.Media)
                    .SetContentType(AudioContentType.Movie)
                    .Build();

                AudioFocusRequestClass focusRequest = new AudioFocusRequestClass.Builder(AudioFocus.Gain)
                    .SetAudioAttributes(playbackAttributes)
                    .SetAcceptsDelayedFocusGain(true)
                    .SetWillPauseWhenDucked(true)
                    .SetOnAudioFocusChangeListener(onAudioFocusChangeListener)
                    .Build();

                audioManager.RequestAudioFocus(focusRequest);
            }
            else
            {
                audioManager.RequestAudioFocus(onAudioFocusChangeListener, Stream.Music, AudioFocus.Gain);
            }
        }

        /// <summary>
        /// Builds the media source for the stored URL, applies the start or resume position, and
        /// prepares the player. It does nothing when no URL is set.
        /// </summary>
        private void SetPlayList()
        {
            if (string.IsNullOrWhiteSpace(videoUrl))
            {
                return;
            }

            var uris = new Android.Net.Uri[] { Android.Net.Uri.Parse(videoUrl) };
            // An empty extension makes BuildMediaSource infer the content type from the URI
            // itself.
            var extensions = new string[] { string.Empty };

            IMediaSource[] mediaSources = new IMediaSource[uris.Length];
            for (int i = 0; i < uris.Length; i++)
            {
                mediaSources[i] = BuildMediaSource(uris[i], extensions[i]);
            }

            var mediaSource = mediaSources.Length == 1 ? mediaSources[0] : new ConcatenatingMediaSource(mediaSources);
            var seekedToInitialPosition = false;

            if (!isLive && initialPlayerPosition != 0)
            {
                player.SeekTo(initialPlayerPosition);
                initialPlayerPosition = 0;
                seekedToInitialPosition = true;
            }

            // For live streams the saved position is moved back by the time spent paused; a pause
            // at 60000 ms lasting 10 s resumes at 50000 ms.
            if (isLive)
            {
                if (timeWhenPaused != default(DateTimeOffset))
                {
                    resumePosition -= (long)(DateTimeOffset.Now - timeWhenPaused).TotalMilliseconds;
                    timeWhenPaused = default(DateTimeOffset);
                }
            }

            var haveResumePosition = resumeWindow != C.IndexUnset;
            if (haveResumePosition)
            {
                player.SeekTo(resumeWindow, resumePosition);
            }

            // Position is reset only when neither an initial seek nor a resume point was applied;
            // state is never reset.
            player.Prepare(mediaSource, !(haveResumePosition || seekedToInitialPosition), false);
            inErrorState = false;
        }

        /// <summary>
        /// Returns null when no DRM scheme was set; otherwise passes the custom data as the
        /// DrmChallengeCustomData key request property.
        /// </summary>
        private IDrmSessionManager SetDrmSessionManager()
        {
            if (drmSchemeUuid != null)
            {
                string[] keyRequestPropertiesArray = new[] { "DrmChallengeCustomData", customData };
                Dictionary<string, string> keyRequestProperties = null;
                // The literal array holds two entries, so this always yields one key/value pair.
                if (keyRequestPropertiesArray != null && keyRequestPropertiesArray.Length >= 2 && keyRequestPropertiesArray.Length % 2 == 0)
                {
                    keyRequestProperties = new Dictionary<string, string>();
                    for (int i = 0; i < keyRequestPropertiesArray.Length - 1; i += 2)
                    {
                        keyRequestProperties[keyRequestPropertiesArray[i]] = keyRequestPropertiesArray[i + 1];
                    }
                }

                try
                {
                    return BuildDrmSessionManagerV18(drmSchemeUuid, licenseUrl, keyRequestProperties);
                }
                catch (UnsupportedDrmException e)
                {
                    // An unsupported scheme goes through normal error handling, and the player is
                    // then built without a DRM session manager.
                    HandlePlayerError(e);
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null below Android 4.3. License requests go over HTTP without a bandwidth meter,
        /// and each key request property is added as a header.
        /// </summary>
        private IDrmSessionManager BuildDrmSessionManagerV18(UUID uuid, string licenseUrl, IDictionary<string, string> keyRequestProperties)
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.JellyBeanMr2)
            {
                return null;
            }

            HttpMediaDrmCallback httpDrmCallback = new HttpMediaDrmCallback(licenseUrl, BuildHttpDataSourceFactory(false));

            if (keyRequestProperties != null && keyRequestProperties.Any())
            {
                foreach (var keyRequestProperty in keyRequestProperties)
                {
                    httpDrmCallback.SetKeyRequestProperty(keyRequestProperty.Key, keyRequestProperty.Value);
                }
            }

            return new DefaultDrmSessionManager(uuid, FrameworkMediaDrm.NewInstance(uuid), httpDrmCallback, null, mainHandler, eventLogger);
        }

        /// <summary>
        /// Only DASH is supported and anything else throws. With external subtitles, the DASH
        /// source sits at index 0 and each SubRip file follows it, so two subtitles give a
        /// three-entry merged source.
        /// </summary>
        private IMediaSource BuildMediaSource(Android.Net.Uri uri, string overrideExtension)
        {
            var type = TextUtils.IsEmpty(overrideExtension) ? Util.InferContentType(uri) : Util.InferContentType("." + overrideExtension);
            switch (type)
            {
                case C.TypeDash:
                    // The manifest is fetched without the bandwidth meter, while chunks use the
                    // shared factory that has it.
                    var dashMediaSource = new DashMediaSource(uri, BuildDataSourceFactory(false), new DefaultDashChunkSource.Factory(mediaDataSourceFactory), mainHandler, eventLogger);
                    if (subtitlesInfo != null)
                    {
                        var count = 1;
                        var mergedSources = new IMediaSource[subtitlesInfo.Count + 1];
                        mergedSources[0] = dashMediaSource;
                        foreach (var subtitle in subtitlesInfo)
                        {
                            mergedSources[count] = new SingleSampleMediaSource(Android.Net.Uri.Parse(subtitle.Item1), mediaDataSourceFactory, Com.Google.Android.Exoplayer2.Format.CreateTextSampleFormat(null, MimeTypes.ApplicationSubrip, 0, subtitle.Item2), C.TimeUnset);
                            count++;
                        }

                        return new MergingMediaSource(mergedSources);
                    }

                    return dashMediaSource;
            }

            throw new IllegalStateException("Unsupported type: " + type);
        }

        /// <summary>
        /// Detaches every listener first so no more events reach this object or the logger. It
        /// saves the play flag and resume position before Release, because the player cannot be
        /// read afterwards, then drops all per-player objects so InitializePlayer builds new ones.
        /// </summary>
        private void ReleasePlayer()
        {
            if (player != null)
            {
                player.RemoveVideoDebugListener(eventLogger);
                player.RemoveAudioDebugListener(eventLogger);
                player.RemoveMetadataOutput(eventLogger);
                player.RemoveListener(eventLogger);
                player.RemoveListener(this);
                shouldAutoPlay = player.PlayWhenReady;

                UpdateResumePosition();
                player.Release();
                trackersManager.HandlePlayerReleased();
                trackersManager.Player = null;

                player = null;
                trackSelector = null;
                trackSelectionHelper = null;
                eventLogger = null;
                isReadyToPlay = false;
                IsPlaying = false;
            }
        }

        /// <summary>
        /// Requires a live player; a negative position is stored as 0, and the pause time is
        /// stamped for the live-stream shift in SetPlayList.
        /// </summary>
        private void UpdateResumePosition()
        {
            timeWhenPaused = DateTimeOffset.Now;
            resumeWindow = player.CurrentWindowIndex;
            resumePosition = System.Math.Max(0, player.CurrentPosition);
        }

        private void ClearResumePosition()
        {
            resumeWindow = C.IndexUnset;
            resumePosition = C.TimeUnset;
        }

        /// <summary>
        /// Uses a new audio session ID from the current activity's context for tunneled playback.
        /// </summary>
        private void EnableAudioTunneling()
        {
            if (trackSelector == null)
            {
                return;
            }

            trackSelector.SetTunnelingAudioSessionId(C.GenerateAudioSessionIdV21(CrossCurrentActivity.Current.Activity.BaseContext));
        }

        /// <summary>
        /// Passing true shares the static bandwidth meter with the built factory; false builds it
        /// without one.
        /// </summary>
        private IDataSourceFactory BuildDataSourceFactory(bool useBandwidthMeter)
        {
            return dataSourceFactoryUtil.BuildDataSourceFactory(useBandwidthMeter ? bandwidthMeter : null);
        }

        private IHttpDataSourceFactory BuildHttpDataSourceFactory(bool useBandwidthMeter)
        {
            return dataSourceFactoryUtil.BuildHttpDataSourceFactory(useBandwidthMeter ? bandwidthMeter : null);
        }
    }
}
