using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Media;
using Android.Views;
using Belberel.Sdk.Abstractions.Controllers;
using Belberel.Sdk.Abstractions.Data;
using Belberel.Sdk.Abstractions.Infrastructure;
using Belberel.Sdk.Abstractions.Models;
using Belberel.Sdk.Abstractions.Services;
using Belberel.Sdk.Lib.Droid.Infrastructure;
using Dordenor.Sdk.Log;
using Plugin.CurrentActivity;

namespace Cydenia.Mobile.Droid
{
    /// <summary>
    /// Reports what the player does; the activity finishes when playback ends.
    /// </summary>
    public class PlayerController : IPlayerController
    {
        public Task OnPlayerStateChangedAsync(PlayerState playerState)
        {
            Logger.Info($"Player state: {playerState}");
            if (playerState == PlayerState.Ended)
            {
                CrossCurrentActivity.Current.Activity.Finish();
            }

            return Task.CompletedTask;
        }

        public void OnReadyToPlay() => Logger.Info("Ready to play");

        public void OnTracksLoaded(IEnumerable<string> subtitles, IEnumerable<string> audioTracks, IEnumerable<QualityModel> qualities)
        {
            Logger.Info($"Subtitles: {string.Join(", ", subtitles)}");
            Logger.Info($"Audio tracks: {string.Join(", ", audioTracks)}");
            Logger.Info($"Qualities: {string.Join(", ", qualities.Select(q => $"{q?.Width}x{q?.Height} {q?.Bitrate} bps"))}");
        }
    }

    /// <summary>
    /// Reports a playback error; the activity finishes.
    /// </summary>
    public class PlayerErrorHandler : IPlayerErrorHandler
    {
        public Task HandleErrorAsync(PlayerError playerError, PlaybackError playbackError)
        {
            Logger.Info($"Player error ({playerError}) {playbackError.Code}: {playbackError.Message}");
            CrossCurrentActivity.Current.Activity.Finish();
            return Task.CompletedTask;
        }
    }

    public class TrackersManager : ITrackersManager
    {
        public object Player { get; set; }

        public void HandlePlayerInitialized() => Logger.Info("Player initialized");

        public void HandlePlayerReleased() => Logger.Info("Player released");
    }

    public class PlayerViewLayer : IDroidPlayerViewLayer
    {
        public View LayerView { get; set; }
        public bool Relayout { get; set; }

        public void SetMeasurements(PlayerMeasurements nativeMeasurements, PlayerMeasurements deviceIndependentMeasurements) =>
            Logger.Info($"Stream layer: {nativeMeasurements.Width}x{nativeMeasurements.Height} px ({deviceIndependentMeasurements.Width}x{deviceIndependentMeasurements.Height})");
    }

    public class AudioFocusListener : Java.Lang.Object, AudioManager.IOnAudioFocusChangeListener
    {
        public void OnAudioFocusChange(AudioFocus focusChange) => Logger.Info($"Audio focus: {focusChange}");
    }

    /// <summary>
    /// Hosts the player's stream layer in its frame layout.
    /// </summary>
    public class PlayerContainer : DroidPlayerContainer
    {
        private readonly IPlayerLogic playerLogic;

        public PlayerContainer(Android.Content.Context context, IPlayerLogic playerLogic)
        {
            frameLayout = new Android.Widget.FrameLayout(context);
            this.playerLogic = playerLogic;
            PlayerLayersDictionary = new Dictionary<string, IPlayerViewLayer>();
        }

        public override void ShowPlayer()
        {
            var streamLayer = (IDroidPlayerViewLayer)playerLogic.GetStreamLayer();
            PlayerLayersDictionary[PlayerLayerName.StreamLayer] = streamLayer;
            frameLayout.AddView(streamLayer.LayerView);
        }

        public override void DestroyPlayer() => playerLogic.DestroyAsync();
    }
}
