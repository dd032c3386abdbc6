/*
 * Describes the visible floating player: a half-size 16:9 player in a bottom corner, the touch
 * gestures that leave this state, and the events raised on entering each next state. The position
 * is computed in device-independent units from the device size, the container width and the status
 * bar height. It is then mirrored for right-to-left layouts and raised when a bottom navigation
 * bar is enabled.
 */
using System.Collections.Generic;
using Android.Runtime;
using Belberel.Sdk.Abstractions.Data;
using Belberel.Sdk.Abstractions.Services;
using Belberel.Sdk.Portable.Utils;
using Belberel.Sdk.Portable.Data;
using Dordenor.Sdk.Abstractions.Services;

namespace Belberel.Sdk.Lib.Droid.PlayerStatesConfigurations
{
    [Preserve(AllMembers = true)]
    public class PlayerFloatingStateConfiguration : PlayerStateConfiguration
    {
        #region constructor
        public PlayerFloatingStateConfiguration(IConfigurationContainer<BelberelSdkConfiguration> configurationContainer, IPlayerMeasurementsProvider playerMeasurementsProvider, IStatusBarService statusBarService)
        {
            PlayerMeasurements playerMeasurements = playerMeasurementsProvider.GetDeviceMeasurements();
            PlayerMeasurements containerMeasurements = playerMeasurementsProvider.GetContainerMeasurements(PlayerLayerName.ContainerLayer);
            double statusBarHeight = statusBarService.GetStatusBarHeightInDIu();

            PlayerMeasurements deviceIndependentStreamMeasurements = new PlayerMeasurements
            {
                Left = containerMeasurements.Left,
                Top = containerMeasurements.Top,
                Width = containerMeasurements.Width,
                Height = containerMeasurements.Width * 9 / 16
            };

            // With a container 360 units wide the player is 180 × 101.25, and Left = 360 - 180 -
            // 10 = 170, which leaves a 10-unit right margin. The bottom edge sits 10 units plus
            // the status bar height above the bottom of the device.
            DeviceIndependentMeasurements = new PlayerMeasurements
            {
                Left = playerMeasurements.Width - deviceIndependentStreamMeasurements.Width * 0.5 - 10,
                Top = playerMeasurements.Height - deviceIndependentStreamMeasurements.Height * 0.5 - 10 - statusBarHeight,
                Width = deviceIndependentStreamMeasurements.Width * 0.5,
                Height = deviceIndependentStreamMeasurements.Height * 0.5
            };

            // In right-to-left layouts the player moves to the left corner with the same 10-unit
            // margin.
            if (LayoutFlowDirection.IsRTL)
            {
                DeviceIndependentMeasurements.Left = 10;
            }

            if (configurationContainer.Configuration.AndroidBottomNavigationBarEnabled)
            {
                DeviceIndependentMeasurements.Top -= 49;
            }

            // Maps each gesture to the next layout state. A short tap leads to the click state, a
            // plain slide to the window state, and a slide to either side to the matching hidden
            // state.
            NextStatesDictionary = new Dictionary<PlayerTouchType, string>
            {
                [PlayerTouchType.Short] = PlayerLayoutState.OnFloatingPlayerClick,
                [PlayerTouchType.Slide] = PlayerLayoutState.Window,
                [PlayerTouchType.SlideLeft] = PlayerLayoutState.FloatingHiddenLeft,
                [PlayerTouchType.SlideRight] = PlayerLayoutState.FloatingHiddenRight
            };

            // Keyed by the target state. Sliding off either side raises DestroyPlayerScope, and
            // reaching the window state raises OnFloatingPlayerClick.
            EventsDictionary = new Dictionary<string, string>
            {
                [PlayerLayoutState.FloatingHiddenLeft] = PlayerEvent.DestroyPlayerScope,
                [PlayerLayoutState.FloatingHiddenRight] = PlayerEvent.DestroyPlayerScope,
                [PlayerLayoutState.Window] = PlayerEvent.OnFloatingPlayerClick
            };

            // Only the stream layer and the floating-controls layer get entries, and both use
            // default settings.
            PlayerLayersConfigurationsDictionary = new Dictionary<string, PlayerStateLayerConfiguration>
            {
                [PlayerLayerName.StreamLayer] = new PlayerStateLayerConfiguration(),
                [PlayerLayerName.FloatingControlsLayer] = new PlayerStateLayerConfiguration()
            };
        }
        #endregion
    }
}
