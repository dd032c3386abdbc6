using System.Collections.Generic;
using System.Threading.Tasks;
using Belberel.Sdk.Abstractions.Data;
using Belberel.Sdk.Abstractions.Models;

namespace Belberel.Sdk.Abstractions.Services
{
    public interface IErrorParser
    {
        PlaybackError Parse(object e);
    }

    public interface IPlayerErrorHandler
    {
        Task HandleErrorAsync(PlayerError playerError, PlaybackError playbackError);
    }

    public interface ITrackersManager
    {
        object Player { get; set; }
        void HandlePlayerInitialized();
        void HandlePlayerReleased();
    }

    public interface ICredentialsService
    {
        string UserName { get; }
        string Password { get; }
        string GetCustomProperty(string key);
        Dictionary<string, string> ReadAllCustomProperties(params string[] excludedProperties);
        void SaveCredentials(string userName, string password);
        void SaveCredentials(string userName, string password, Dictionary<string, string> customFields);
        void UpdatePassword(string newPassword);
        void DeleteCredentials();
        bool DoesCredentialsExist();
    }

    public interface IPlayerMeasurementsProvider
    {
        PlayerMeasurements GetDeviceMeasurements();
        PlayerMeasurements GetRealDeviceMeasurements();
        PlayerMeasurements GetContainerMeasurements(string containerName);
        PlayerMeasurements GetScaledContainerMeasurements(string containerName);
        void SetContainerMeasurements(string containerName, PlayerMeasurements measurements);
        void ResetContainerMeasurements(string containerName);
    }

    public interface IPlayerMeasurementsCalculator
    {
        PlayerMeasurements GetNativeMeasurements(PlayerMeasurements deviceIndependentMeasurements);
    }
}

namespace Belberel.Sdk.Abstractions.Controllers
{
    public interface IPlayerController
    {
        Task OnPlayerStateChangedAsync(PlayerState playerState);
        void OnReadyToPlay();
        void OnTracksLoaded(IEnumerable<string> subtitles, IEnumerable<string> audioTracks, IEnumerable<QualityModel> qualities);
    }
}
