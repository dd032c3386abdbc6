using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Belberel.Sdk.Abstractions.Data;
using Dordenor.Video.Contracts;

namespace Belberel.Sdk.Abstractions.Infrastructure
{
    public interface IPlayerViewLayer
    {
    }

    public interface IPlayerConfiguration
    {
    }

    public interface IPlayerContainer
    {
    }

    public interface IPlayerLogic
    {
        bool IsPlaying { get; set; }
        PlaybackData PlaybackData { get; set; }
        IPlayerViewLayer GetStreamLayer();
        Task PlayAsync(string url, StreamType streamType, TimeSpan? startPosition);
        Task PlayDrmAsync(string url, DrmSystemType type, string videoLicenseUrl, string videoCustomData, StreamType streamType, TimeSpan? startPosition);
        void Pause();
        void Resume();
        void Seek(long time);
        void SetProgress(float time);
        long GetProgress();
        long GetProgressForLive();
        long GetDuration();
        long GetBufferedProgress();
        long GetSuggestedPresentationDelay();
        void Mute();
        void Unmute();
        void SelectAudioTrack(int index);
        void SelectQuality(int index);
        void SelectAutomaticQuality();
        void SelectSubtitles(int index);
        void HideSubtitles();
        void SetExternalSubtitlesSource(IEnumerable<MediaTrackResult> mediaTracks);
        void OnSizeChanged(string currentPlayerState);
        Task StopAsync();
        Task DestroyAsync();
        Task OnSleepAsync();
        Task OnResumeAsync();
    }
}
