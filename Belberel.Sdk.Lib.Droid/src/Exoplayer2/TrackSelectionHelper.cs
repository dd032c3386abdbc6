using System.Collections.Generic;
using System.Linq;
using Android.Runtime;
using Belberel.Sdk.Abstractions.Models;
using Com.Google.Android.Exoplayer2;
using Com.Google.Android.Exoplayer2.Trackselection;

namespace Belberel.Sdk.Lib.Droid.Exoplayer2
{
    /// <summary>
    /// One track of a renderer, found by its renderer, group and index.
    /// </summary>
    public class TrackItem
    {
        public string TrackName { get; set; }
        public object AdditionalData { get; set; }
        public int RendererIndex { get; set; }
        public int GroupIndex { get; set; }
        public int TrackIndex { get; set; }
    }

    /// <summary>
    /// Lists the tracks of the current mapping by type and changes the track selector's choice; the
    /// indexes are those of the lists that RetrieveTracks gives.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class TrackSelectionHelper
    {
        #region fields
        private readonly DefaultTrackSelector trackSelector;
        #endregion

        #region constructor
        public TrackSelectionHelper(SimpleExoPlayer player, DefaultTrackSelector trackSelector)
        {
            this.trackSelector = trackSelector;
        }
        #endregion

        #region methods
        /// <summary>
        /// A list per C.TrackType* index (text, audio, video), null for a type no renderer plays.
        /// Video tracks are named by height ("720p") and carry a QualityModel; the others by language.
        /// </summary>
        public List<TrackItem>[] RetrieveTracks(MappingTrackSelector.MappedTrackInfo mappedTrackInfo)
        {
            var tracks = new List<TrackItem>[C.TrackTypeText + 1];
            for (int renderer = 0; renderer < (mappedTrackInfo?.Length ?? 0); renderer++)
            {
                int type = mappedTrackInfo.GetRendererType(renderer);
                if (type != C.TrackTypeText && type != C.TrackTypeAudio && type != C.TrackTypeVideo)
                {
                    continue;
                }

                tracks[type] = tracks[type] ?? new List<TrackItem>();
                var groups = mappedTrackInfo.GetTrackGroups(renderer);
                for (int group = 0; group < groups.Length; group++)
                {
                    for (int track = 0; track < groups.Get(group).Length; track++)
                    {
                        Format format = groups.Get(group).GetFormat(track);
                        tracks[type].Add(new TrackItem
                        {
                            TrackName = type == C.TrackTypeVideo ? $"{format.Height}p" : format.Language ?? format.Id,
                            AdditionalData = type == C.TrackTypeVideo ? new QualityModel { Bitrate = format.Bitrate, Width = format.Width, Height = format.Height } : null,
                            RendererIndex = renderer,
                            GroupIndex = group,
                            TrackIndex = track
                        });
                    }
                }
            }

            return tracks;
        }

        public void SelectAudio(int index) => SelectTrack(C.TrackTypeAudio, index);

        public void SelectQuality(int index) => SelectTrack(C.TrackTypeVideo, index);

        public void SelectSubtitles(int index)
        {
            TrackItem track = GetTrack(C.TrackTypeText, index);
            if (track != null)
            {
                trackSelector.SetRendererDisabled(track.RendererIndex, false);
                SelectTrack(C.TrackTypeText, index);
            }
        }

        /// <summary>
        /// Drops the quality override, so the selector adapts the video again.
        /// </summary>
        public void SelectAutomaticQuality()
        {
            foreach (int renderer in GetRenderers(C.TrackTypeVideo))
            {
                trackSelector.ClearSelectionOverrides(renderer);
            }
        }

        public void HideSubtitles()
        {
            foreach (int renderer in GetRenderers(C.TrackTypeText))
            {
                trackSelector.SetRendererDisabled(renderer, true);
            }
        }

        private void SelectTrack(int type, int index)
        {
            TrackItem track = GetTrack(type, index);
            if (track != null)
            {
                trackSelector.SetSelectionOverride(
                    track.RendererIndex,
                    trackSelector.CurrentMappedTrackInfo.GetTrackGroups(track.RendererIndex),
                    new DefaultTrackSelector.SelectionOverride(track.GroupIndex, track.TrackIndex));
            }
        }

        private TrackItem GetTrack(int type, int index) => RetrieveTracks(trackSelector.CurrentMappedTrackInfo)[type]?.ElementAtOrDefault(index);

        private IEnumerable<int> GetRenderers(int type)
        {
            var mappedTrackInfo = trackSelector.CurrentMappedTrackInfo;
            return Enumerable.Range(0, mappedTrackInfo?.Length ?? 0).Where(renderer => mappedTrackInfo.GetRendererType(renderer) == type);
        }
        #endregion
    }
}
