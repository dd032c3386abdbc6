/*
 * Describes the phone fullscreen state, in which the player is laid out rotated by 90 degrees over
 * the whole real screen. The container takes the screen's width and height swapped and rounded up.
 * The stream layer gets the largest 16:9 box that fits, and the fullscreen controls layer is
 * hidden while the transform runs. The change to this state is not animated.
 */
using System;
using System.Collections.Generic;
using Android.Runtime;
using Belberel.Sdk.Abstractions.Data;
using Belberel.Sdk.Abstractions.Services;
using Belberel.Sdk.Portable.Utils;

namespace Belberel.Sdk.Lib.Droid.PlayerStatesConfigurations
{
    [Preserve(AllMembers = true)]
    public class PlayerFullscreenPhoneStateConfiguration : PlayerStateConfiguration
    {
        #region constructor
        public PlayerFullscreenPhoneStateConfiguration(IPlayerMeasurementsProvider playerMeasurementsProvider)
        {
            var realDeviceMeasurements = playerMeasurementsProvider.GetRealDeviceMeasurements();

            Animate = false;
            DeviceIndependentMeasurements = new PlayerMeasurements
            {
                Left = realDeviceMeasurements.Left,
                Top = realDeviceMeasurements.Top,
                Width = Math.Ceiling(realDeviceMeasurements.Height),
                Height = Math.Ceiling(realDeviceMeasurements.Width), // swapping width and height cause fullscreen is rotated by 90 deg
                DeviceHasNotch = realDeviceMeasurements.DeviceHasNotch
            };

            if (LayoutFlowDirection.IsRTL)
            {
                // Shifts the rotated container by the difference between the two sides; a 360 ×
                // 640 screen gives Left = -640 + 360 = -280.
                DeviceIndependentMeasurements.Left = -realDeviceMeasurements.Height + realDeviceMeasurements.Width;
            }

            // The ratio of the unrotated screen, for example 400 / 600 ≈ 0.667, which is compared
            // below with 9/16 = 0.5625.
            var deviceProportions = realDeviceMeasurements.Width / realDeviceMeasurements.Height;
            var fullscreenProportions = 16.0 / 9.0;

            var streamMeasurements = new PlayerMeasurements
            {
                Left = realDeviceMeasurements.Left,
                Top = realDeviceMeasurements.Top,
                Width = realDeviceMeasurements.Height,
                Height = realDeviceMeasurements.Width,
                DeviceHasNotch = realDeviceMeasurements.DeviceHasNotch
            };

            // Fits a 16:9 stream into the rotated screen: a screen whose Width/Height is above 9/16
            // is narrower than 16:9 once rotated, so the width is kept; otherwise the height is.
            // The other side is derived from the fixed one, then rounded up.
            if (deviceProportions > 1 / fullscreenProportions)
            {
                // For a 400 × 600 screen the width stays 600 and the height becomes 600 / (16/9) =
                // 337.5, which is rounded up to 338.
                streamMeasurements.Height = streamMeasurements.Width / fullscreenProportions;
            }
            else
            {
                // For a 360 × 740 screen (ratio about 0.486) the height stays 360 and the width
                // becomes 360 × 16/9, about 640.
                streamMeasurements.Width = streamMeasurements.Height * fullscreenProportions;
            }

            streamMeasurements.Width = Math.Ceiling(streamMeasurements.Width);
            streamMeasurements.Height = Math.Ceiling(streamMeasurements.Height);

            PlayerLayersConfigurationsDictionary = new Dictionary<string, PlayerStateLayerConfiguration>
            {
                [PlayerLayerName.StreamLayer] = new PlayerStateLayerConfiguration { DeviceIndependentMeasurements = streamMeasurements },
                [PlayerLayerName.FullscreenControlsLayer] = new PlayerStateLayerConfiguration { HideOnTransform = true }
            };
        }
        #endregion
    }
}
