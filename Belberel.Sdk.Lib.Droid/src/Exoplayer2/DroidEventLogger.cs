using System.Linq;
using Android.Runtime;
using Com.Google.Android.Exoplayer2;
using Com.Google.Android.Exoplayer2.Audio;
using Com.Google.Android.Exoplayer2.Drm;
using Com.Google.Android.Exoplayer2.Metadata;
using Com.Google.Android.Exoplayer2.Source;
using Com.Google.Android.Exoplayer2.Trackselection;
using Com.Google.Android.Exoplayer2.Upstream;
using Com.Google.Android.Exoplayer2.Video;
using Dordenor.Sdk.Log;

namespace Belberel.Sdk.Lib.Droid.Exoplayer2
{
    /// <summary>
    /// Logs what the player, its media sources and its DRM session manager report.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class DroidEventLogger : Java.Lang.Object, IPlayerEventListener, IMetadataOutput, IAudioRendererEventListener,
        IVideoRendererEventListener, IMediaSourceEventListener, DefaultDrmSessionManager.IEventListener
    {
        #region fields
        private readonly DefaultTrackSelector trackSelector;
        #endregion

        #region constructor
        public DroidEventLogger(DefaultTrackSelector trackSelector)
        {
            this.trackSelector = trackSelector;
        }
        #endregion

        #region methods
        public void OnPlayerStateChanged(bool playWhenReady, int playbackState) => Log($"state [{playWhenReady}, {playbackState}]");

        public void OnPlayerError(ExoPlaybackException error) => Log($"playerFailed [{error.Cause?.GetType().Name}: {error.Message}]");

        /// <summary>
        /// Logs each renderer's formats, the selected ones marked with [X].
        /// </summary>
        public void OnTracksChanged(TrackGroupArray trackGroups, TrackSelectionArray trackSelections)
        {
            var mappedTrackInfo = trackSelector.CurrentMappedTrackInfo;
            for (int renderer = 0; renderer < (mappedTrackInfo?.Length ?? 0); renderer++)
            {
                var groups = mappedTrackInfo.GetTrackGroups(renderer);
                Format selected = trackSelections.Get(renderer)?.SelectedFormat;
                var formats = Enumerable.Range(0, groups.Length).SelectMany(g => Enumerable.Range(0, groups.Get(g).Length).Select(groups.Get(g).GetFormat));
                Log($"tracks renderer {renderer}: {string.Join(", ", formats.Select(f => $"[{(f == selected ? "X" : " ")}] {FormatToString(f)}"))}");
            }
        }

        public void OnPositionDiscontinuity(int reason) => Log($"positionDiscontinuity [{reason}]");

        public void OnAudioInputFormatChanged(Format format) => Log($"audioFormatChanged [{FormatToString(format)}]");

        public void OnVideoInputFormatChanged(Format format) => Log($"videoFormatChanged [{FormatToString(format)}]");

        public void OnLoadCompleted(DataSpec dataSpec, long bytesLoaded) => Log($"loadCompleted [{dataSpec.Uri}, {bytesLoaded} bytes]");

        public void OnLoadError(DataSpec dataSpec, Java.IO.IOException error) => Log($"loadError [{dataSpec.Uri}, {error.Message}]");

        public void OnDrmKeysLoaded() => Log("drmKeysLoaded");

        public void OnDrmSessionManagerError(Java.Lang.Exception e) => Log($"drmSessionManagerError [{e.Message}]");

        private static string FormatToString(Format format) =>
            $"id={format.Id}, mimeType={format.SampleMimeType}, bitrate={format.Bitrate}, res={format.Width}x{format.Height}, language={format.Language}";

        private static void Log(string message) => Logger.Info("EventLogger: " + message);
        #endregion
    }
}
