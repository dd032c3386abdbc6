// Stand-in for ExoPlayer 2.8's binding: media sources, which load a DASH manifest or a side-loaded
// text sample into track groups, and the formats of those tracks. Nothing is decoded.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Android.OS;
using Com.Google.Android.Exoplayer2.Drm;
using Com.Google.Android.Exoplayer2.Source.Dash.Manifest;
using Com.Google.Android.Exoplayer2.Upstream;

namespace Com.Google.Android.Exoplayer2
{
    public sealed class Format : Java.Lang.Object
    {
        public string Id { get; set; }
        public string SampleMimeType { get; set; }
        public int Bitrate { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public string Language { get; set; }

        /// <summary>
        /// Any mime type that is neither video/ nor audio/ counts as text in this stub, null
        /// included. ExoPlayer's MimeTypes.getTrackType gives an unknown track type for a type it
        /// does not recognise.
        /// </summary>
        internal int TrackType => SampleMimeType?.StartsWith("video/") == true ? C.TrackTypeVideo
            : SampleMimeType?.StartsWith("audio/") == true ? C.TrackTypeAudio : C.TrackTypeText;

        /// <summary>
        /// selectionFlags is dropped in this stub. ExoPlayer keeps it in the format's selection
        /// flags.
        /// </summary>
        public static Format CreateTextSampleFormat(string id, string sampleMimeType, int selectionFlags, string language) =>
            new Format { Id = id, SampleMimeType = sampleMimeType, Language = language };
    }
}

namespace Com.Google.Android.Exoplayer2.Source
{
    public interface IMediaSourceEventListener
    {
        void OnLoadCompleted(DataSpec dataSpec, long bytesLoaded);
        void OnLoadError(DataSpec dataSpec, Java.IO.IOException error);
    }

    /// <summary>
    /// What a source gives once prepared: its track groups and its manifest, if any.
    /// </summary>
    public sealed class PreparedSource
    {
        public PreparedSource(IEnumerable<TrackGroup> groups, Java.Lang.Object manifest)
        {
            Groups = groups.ToList();
            Manifest = manifest;
        }

        public List<TrackGroup> Groups { get; }
        public Java.Lang.Object Manifest { get; }
    }

    public interface IMediaSource
    {
        PreparedSource PrepareSource();
    }

    public sealed class TrackGroup : Java.Lang.Object
    {
        private readonly Format[] formats;

        public TrackGroup(params Format[] formats) => this.formats = formats;

        public int Length => formats.Length;

        public Format GetFormat(int index) => formats[index];
    }

    public sealed class TrackGroupArray : Java.Lang.Object
    {
        private readonly TrackGroup[] groups;

        public TrackGroupArray(params TrackGroup[] groups) => this.groups = groups;

        public int Length => groups.Length;

        public TrackGroup Get(int index) => groups[index];
    }

    public class SingleSampleMediaSource : Java.Lang.Object, IMediaSource
    {
        private readonly Format format;

        /// <summary>
        /// The uri, data source factory and duration are ignored in this stub, so no sample is ever
        /// loaded. ExoPlayer's source loads the sample from the uri.
        /// </summary>
        public SingleSampleMediaSource(global::Android.Net.Uri uri, IDataSourceFactory dataSourceFactory, Format format, long durationUs)
        {
            this.format = format;
        }

        public PreparedSource PrepareSource() => new PreparedSource(new[] { new TrackGroup(format) }, null);
    }

    /// <summary>
    /// Plays its sources together: their tracks side by side, the first one's manifest.
    /// </summary>
    public class MergingMediaSource : Java.Lang.Object, IMediaSource
    {
        private readonly IMediaSource[] sources;

        public MergingMediaSource(params IMediaSource[] mediaSources) => sources = mediaSources;

        public PreparedSource PrepareSource()
        {
            var prepared = sources.Select(s => s.PrepareSource()).ToList();
            return new PreparedSource(prepared.SelectMany(p => p.Groups), prepared[0].Manifest);
        }
    }

    /// <summary>
    /// Plays its sources one after the other; the player here plays the first window.
    /// </summary>
    public class ConcatenatingMediaSource : Java.Lang.Object, IMediaSource
    {
        private readonly IMediaSource[] sources;

        public ConcatenatingMediaSource(params IMediaSource[] mediaSources) => sources = mediaSources;

        /// <summary>
        /// Only the first source is prepared here, so the others give no tracks. ExoPlayer prepares
        /// every source and joins their timelines.
        /// </summary>
        public PreparedSource PrepareSource() => sources[0].PrepareSource();
    }
}

namespace Com.Google.Android.Exoplayer2.Source.Dash
{
    using Com.Google.Android.Exoplayer2.Source;

    public static class DefaultDashChunkSource
    {
        public class Factory : Java.Lang.Object
        {
            public Factory(IDataSourceFactory dataSourceFactory) => DataSourceFactory = dataSourceFactory;

            public IDataSourceFactory DataSourceFactory { get; }
        }
    }

    /// <summary>
    /// Loads the MPD through the manifest data source factory and tells the listener how it went.
    /// </summary>
    public class DashMediaSource : Java.Lang.Object, IMediaSource
    {
        private readonly global::Android.Net.Uri uri;
        private readonly IDataSourceFactory manifestDataSourceFactory;
        private readonly Handler eventHandler;
        private readonly IMediaSourceEventListener eventListener;

        /// <summary>
        /// chunkSourceFactory is ignored in this stub. ExoPlayer uses it to build the loaders for
        /// the media segments.
        /// </summary>
        public DashMediaSource(global::Android.Net.Uri manifestUri, IDataSourceFactory manifestDataSourceFactory, DefaultDashChunkSource.Factory chunkSourceFactory, Handler eventHandler, IMediaSourceEventListener eventListener)
        {
            uri = manifestUri;
            this.manifestDataSourceFactory = manifestDataSourceFactory;
            this.eventHandler = eventHandler;
            this.eventListener = eventListener;
        }

        public PreparedSource PrepareSource()
        {
            var dataSpec = new DataSpec(uri);
            try
            {
                var data = manifestDataSourceFactory.CreateDataSource().Load(dataSpec);
                var manifest = DashManifest.Parse(data);
                eventHandler.PostOrRun(() => eventListener?.OnLoadCompleted(dataSpec, data.Length));
                return new PreparedSource(manifest.Groups, manifest);
            }
            catch (Java.IO.IOException e)
            {
                eventHandler.PostOrRun(() => eventListener?.OnLoadError(dataSpec, e));
                throw;
            }
        }
    }
}

namespace Com.Google.Android.Exoplayer2.Source.Dash.Manifest
{
    using Com.Google.Android.Exoplayer2.Source;

    public class DashManifest : Java.Lang.Object
    {
        public bool Dynamic { get; private set; }
        public long DurationMs { get; private set; }
        public long MinBufferTimeMs { get; private set; }
        public long SuggestedPresentationDelayMs { get; private set; }
        public long TimeShiftBufferDepthMs { get; private set; }
        internal List<TrackGroup> Groups { get; } = new List<TrackGroup>();

        /// <summary>
        /// The DRM schemes of the ContentProtection elements named by a UUID, with their PSSH data.
        /// </summary>
        internal Dictionary<Java.Util.UUID, byte[]> SchemeData { get; } = new Dictionary<Java.Util.UUID, byte[]>();

        internal static DashManifest Parse(byte[] data)
        {
            XElement mpd;
            try
            {
                mpd = XElement.Parse(Encoding.UTF8.GetString(data));
            }
            catch (XmlException e)
            {
                throw new ParserException(e.Message);
            }

            if (mpd.Name.LocalName != "MPD")
            {
                throw new ParserException("Not an MPD: " + mpd.Name.LocalName);
            }

            long Milliseconds(string name) => mpd.Attribute(name) is XAttribute a ? (long)XmlConvert.ToTimeSpan(a.Value).TotalMilliseconds : C.TimeUnset;
            IEnumerable<XElement> Children(XElement element, string name) => element.Elements().Where(e => e.Name.LocalName == name);

            var manifest = new DashManifest
            {
                Dynamic = (string)mpd.Attribute("type") == "dynamic",
                DurationMs = Milliseconds("mediaPresentationDuration"),
                MinBufferTimeMs = Milliseconds("minBufferTime"),
                SuggestedPresentationDelayMs = Milliseconds("suggestedPresentationDelay"),
                TimeShiftBufferDepthMs = Milliseconds("timeShiftBufferDepth"),
            };
            // Adaptation sets from every Period are collected into one flat list here. ExoPlayer's
            // DashManifest keeps them apart, per period.
            foreach (var set in mpd.Descendants().Where(e => e.Name.LocalName == "AdaptationSet"))
            {
                string language = (string)set.Attribute("lang") ?? Children(set, "Label").FirstOrDefault()?.Value;
                // A missing bandwidth, width or height gives 0 in this stub. ExoPlayer's parser
                // gives Format.NO_VALUE, which is -1.
                manifest.Groups.Add(new TrackGroup(Children(set, "Representation").Select(r => new Format
                {
                    Id = (string)r.Attribute("id"),
                    SampleMimeType = (string)r.Attribute("mimeType") ?? (string)set.Attribute("mimeType"),
                    Bitrate = (int?)r.Attribute("bandwidth") ?? 0,
                    Width = (int?)r.Attribute("width") ?? 0,
                    Height = (int?)r.Attribute("height") ?? 0,
                    Language = language,
                }).ToArray()));
                foreach (var protection in Children(set, "ContentProtection"))
                {
                    string scheme = (string)protection.Attribute("schemeIdUri") ?? string.Empty;
                    if (scheme.StartsWith("urn:uuid:", StringComparison.OrdinalIgnoreCase) && Guid.TryParse(scheme.Substring(9), out var uuid))
                    {
                        string pssh = protection.Elements().FirstOrDefault(e => e.Name.LocalName == "pssh")?.Value;
                        manifest.SchemeData[new Java.Util.UUID(uuid)] = pssh == null ? new byte[0] : Convert.FromBase64String(pssh.Trim());
                    }
                }
            }

            return manifest;
        }
    }
}
