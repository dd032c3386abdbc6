// Stand-in for the outside Dordenor SDK's Xamarin.Forms services and the plain implementations of
// them that the app's start hands to the player SDK.
using Belberel.Sdk.Abstractions.Data;
using Xamarin.Forms;

namespace Dordenor.Sdk.XF.Services
{
    public interface INavigationService
    {
        Page CurrentPage { get; }
    }

    public interface IDeviceXFMeasurementsProvider
    {
        /// <summary>
        /// The area that the app's pages get, in device-independent units.
        /// </summary>
        PlayerMeasurements GetDeviceMeasurements();

        /// <summary>
        /// The whole screen, system bars included, in device-independent units.
        /// </summary>
        PlayerMeasurements GetRealDeviceMeasurements();

        /// <summary>
        /// Where the view was laid out in its parent, and its size.
        /// </summary>
        PlayerMeasurements GetContainerMeasurements(View view);
    }

    public class NavigationService : INavigationService
    {
        public Page CurrentPage => Application.Current?.MainPage;
    }

    public class DeviceXFMeasurementsProvider : IDeviceXFMeasurementsProvider
    {
        private readonly Size screen;
        private readonly Size realScreen;

        public DeviceXFMeasurementsProvider(Size screenDIu, Size realScreenDIu)
        {
            screen = screenDIu;
            realScreen = realScreenDIu;
        }

        public PlayerMeasurements GetDeviceMeasurements() =>
            new PlayerMeasurements { Width = screen.Width, Height = screen.Height };

        public PlayerMeasurements GetRealDeviceMeasurements() =>
            new PlayerMeasurements { Width = realScreen.Width, Height = realScreen.Height };

        public PlayerMeasurements GetContainerMeasurements(View view) => new PlayerMeasurements
        {
            Left = view.X,
            Top = view.Y,
            Width = view.Width,
            Height = view.Height,
            Rotation = view.Rotation
        };
    }
}
