// Stand-in for ExoPlayer 2.8's binding: the track selector, which maps the track groups to the
// video, audio and text renderers and chooses a format for each, by override or automatically.
using System;
using System.Collections.Generic;
using System.Linq;
using Com.Google.Android.Exoplayer2.Source;
using Com.Google.Android.Exoplayer2.Upstream;

namespace Com.Google.Android.Exoplayer2.Trackselection
{
    public interface ITrackSelectionFactory
    {
    }

    public interface ITrackSelection
    {
        Format SelectedFormat { get; }
    }

    public static class AdaptiveTrackSelection
    {
        public class Factory : Java.Lang.Object, ITrackSelectionFactory
        {
            public Factory(DefaultBandwidthMeter bandwidthMeter) => BandwidthMeter = bandwidthMeter;

            public DefaultBandwidthMeter BandwidthMeter { get; }
        }
    }

    public class FixedTrackSelection : Java.Lang.Object, ITrackSelection
    {
        public FixedTrackSelection(Format format) => SelectedFormat = format;

        public Format SelectedFormat { get; }
    }

    public sealed class TrackSelectionArray : Java.Lang.Object
    {
        private readonly ITrackSelection[] selections;

        public TrackSelectionArray(params ITrackSelection[] selections) => this.selections = selections;

        public int Length => selections.Length;

        /// <summary>
        /// The renderer's selection, or null when it plays nothing.
        /// </summary>
        public ITrackSelection Get(int index) => selections[index];
    }

    public static class MappingTrackSelector
    {
        public sealed class MappedTrackInfo : Java.Lang.Object
        {
            private readonly int[] rendererTypes;
            private readonly TrackGroupArray[] rendererTrackGroups;

            internal MappedTrackInfo(int[] rendererTypes, TrackGroupArray[] rendererTrackGroups)
            {
                this.rendererTypes = rendererTypes;
                this.rendererTrackGroups = rendererTrackGroups;
            }

            public int Length => rendererTypes.Length;

            public int GetRendererType(int rendererIndex) => rendererTypes[rendererIndex];

            public TrackGroupArray GetTrackGroups(int rendererIndex) => rendererTrackGroups[rendererIndex];
        }
    }

    public class DefaultTrackSelector : Java.Lang.Object
    {
        /// <summary>
        /// The renderers of the default renderers factory, in its order.
        /// </summary>
        private static readonly int[] RendererTypes = { C.TrackTypeVideo, C.TrackTypeAudio, C.TrackTypeText };

        private readonly Dictionary<int, SelectionOverride> selectionOverrides = new Dictionary<int, SelectionOverride>();
        private readonly HashSet<int> disabledRenderers = new HashSet<int>();

        public DefaultTrackSelector(ITrackSelectionFactory adaptiveTrackSelectionFactory) { }

        public sealed class SelectionOverride : Java.Lang.Object
        {
            public SelectionOverride(int groupIndex, params int[] tracks)
            {
                GroupIndex = groupIndex;
                Tracks = tracks;
            }

            public int GroupIndex { get; }
            public int[] Tracks { get; }
        }

        public MappingTrackSelector.MappedTrackInfo CurrentMappedTrackInfo { get; private set; }
        public int TunnelingAudioSessionId { get; private set; } = C.AudioSessionIdUnset;

        /// <summary>
        /// Raised when a change of choice needs the player to select its tracks again.
        /// </summary>
        internal event Action Invalidated;

        public void SetTunnelingAudioSessionId(int tunnelingAudioSessionId) => TunnelingAudioSessionId = tunnelingAudioSessionId;

        public void SetSelectionOverride(int rendererIndex, TrackGroupArray groups, SelectionOverride selectionOverride)
        {
            selectionOverrides[rendererIndex] = selectionOverride;
            Invalidated?.Invoke();
        }

        public void ClearSelectionOverrides(int rendererIndex)
        {
            selectionOverrides.Remove(rendererIndex);
            Invalidated?.Invoke();
        }

        public void SetRendererDisabled(int rendererIndex, bool disabled)
        {
            if (disabled)
            {
                disabledRenderers.Add(rendererIndex);
            }
            else
            {
                disabledRenderers.Remove(rendererIndex);
            }

            Invalidated?.Invoke();
        }

        /// <summary>
        /// Maps the groups to the renderers of their type and selects for each renderer: nothing when
        /// it is disabled; the override's track, the highest bitrate of the override's tracks for
        /// video; else automatically the highest video bitrate, the first audio track and no text.
        /// </summary>
        internal TrackSelectionArray SelectTracks(IList<TrackGroup> groups)
        {
            var rendererGroups = RendererTypes.Select(type => new TrackGroupArray(groups.Where(g => g.Length > 0 && g.GetFormat(0).TrackType == type).ToArray())).ToArray();
            CurrentMappedTrackInfo = new MappingTrackSelector.MappedTrackInfo(RendererTypes, rendererGroups);
            return new TrackSelectionArray(RendererTypes.Select((type, renderer) =>
            {
                var trackGroups = rendererGroups[renderer];
                IEnumerable<Format> candidates = Enumerable.Range(0, trackGroups.Length).SelectMany(g => Enumerable.Range(0, trackGroups.Get(g).Length).Select(trackGroups.Get(g).GetFormat));
                if (disabledRenderers.Contains(renderer))
                {
                    return null;
                }

                if (selectionOverrides.TryGetValue(renderer, out var selectionOverride))
                {
                    candidates = selectionOverride.Tracks.Select(trackGroups.Get(selectionOverride.GroupIndex).GetFormat);
                }
                else if (type == C.TrackTypeText)
                {
                    return null;
                }

                var format = type == C.TrackTypeVideo ? candidates.OrderByDescending(f => f.Bitrate).FirstOrDefault() : candidates.FirstOrDefault();
                return format == null ? null : (ITrackSelection)new FixedTrackSelection(format);
            }).ToArray());
        }
    }
}
