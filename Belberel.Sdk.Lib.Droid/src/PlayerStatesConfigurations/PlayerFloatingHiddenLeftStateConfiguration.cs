/*
 * Describes the floating player's hidden-left state: a half-size 16:9 player parked just past the
 * left screen edge, at the same vertical position the visible floating state uses. Sizes come from
 * the device measurements, the container measurements and the status bar height, all in
 * device-independent units.
 */
using Android.Runtime;
using Belberel.Sdk.Abstractions.Data;
using Belberel.Sdk.Abstractions.Services;
using Belberel.Sdk.Portable.Utils;
using Belberel.Sdk.Portable.Data;
using Dordenor.Sdk.Abstractions.Services;

namespace Belberel.Sdk.Lib.Droid.PlayerStatesConfigurations
{
    [Preserve(AllMembers = true)]
    public class PlayerFloatingHiddenLeftStateConfiguration : PlayerStateConfiguration
    {
        #region constructor
        public PlayerFloatingHiddenLeftStateConfiguration(IConfigurationContainer<BelberelSdkConfiguration> configurationContainer, IPlayerMeasurementsProvider playerMeasurementsProvider, IStatusBarService statusBarService)
        {
            PlayerMeasurements playerMeasurements = playerMeasurementsProvider.GetDeviceMeasurements();
            PlayerMeasurements containerMeasurements = playerMeasurementsProvider.GetContainerMeasurements(PlayerLayerName.ContainerLayer);
            double statusBarHeight = statusBarService.GetStatusBarHeightInDIu();

            // The height follows a 16:9 ratio from the container width; for example, a width of
            // 360 gives a height of 202.5.
            PlayerMeasurements deviceIndependentStreamMeasurements = new PlayerMeasurements
            {
                Left = containerMeasurements.Left,
                Top = containerMeasurements.Top,
                Width = containerMeasurements.Width,
                Height = containerMeasurements.Width * 9 / 16
            };

            // Left is minus the player's width, so the player's right edge sits at x = 0. With a
            // container width of 360 the player is 180 × 101.25 at Left -180. On a device 640
            // units high with a 24-unit status bar, Top is 640 - 50.625 - 10 - 24 = 555.375.
            DeviceIndependentMeasurements = new PlayerMeasurements
            {
                Left = -deviceIndependentStreamMeasurements.Width * 0.5,
                Top = playerMeasurements.Height - deviceIndependentStreamMeasurements.Height * 0.5 - 10 - statusBarHeight,
                Width = deviceIndependentStreamMeasurements.Width * 0.5,
                Height = deviceIndependentStreamMeasurements.Height * 0.5,
            };

            // Raises the player by 49 units to clear the bottom navigation bar.
            if (configurationContainer.Configuration.AndroidBottomNavigationBarEnabled)
            {
                DeviceIndependentMeasurements.Top -= 49;
            }

            Hidden = true;
        }
        #endregion
    }
}
