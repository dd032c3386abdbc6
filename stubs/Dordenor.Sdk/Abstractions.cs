// Stand-in for the outside Dordenor SDK: the settings, service contracts and video contracts that
// the player SDK and the app name. No registry serves this SDK.
using System.Collections.Generic;

namespace Dordenor.Sdk.Abstractions.Data
{
    public class AppSettings
    {
        public string AppName { get; set; }
        public string Environment { get; set; }
    }
}

namespace Dordenor.Sdk.Abstractions.Services
{
    public interface IStringsService
    {
        /// <summary>
        /// The text kept under the key, formatted with the arguments; null for an unknown key.
        /// </summary>
        string Format(string key, params object[] args);
    }

    public interface IStatusBarService
    {
        double GetStatusBarHeightInDIu();
    }

    public interface IConfigurationContainer<T>
    {
        T Configuration { get; }
    }

    public interface IScreenDimensionsManager
    {
        double ScreenWidthDIu { get; }
        double ScreenHeightDIu { get; }
    }
}

namespace Dordenor.Video.Contracts
{
    public enum StreamType
    {
        Dash,
        Hls,
    }

    public enum DrmSystemType
    {
        Widevine,
        Playready,
    }

    public enum MediaTrackType
    {
        Audio,
        Subtitle,
    }

    public class MediaTrackResult
    {
        public MediaTrackType Type { get; set; }
        public string Url { get; set; }
        public string DisplayName { get; set; }
    }
}
