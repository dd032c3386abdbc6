/*
 * Converts device-independent player measurements into pixels by multiplying each value by the
 * system display density.
 */
using System;
using Android.Runtime;
using Belberel.Sdk.Abstractions.Data;
using Belberel.Sdk.Abstractions.Services;
using Dordenor.Sdk.Log;

namespace Belberel.Sdk.Lib.Droid.Services.Implementations
{
    [Preserve(AllMembers = true)]
    public class PlayerMeasurementsCalculator : IPlayerMeasurementsCalculator
    {
        #region methods
        public PlayerMeasurements GetNativeMeasurements(PlayerMeasurements deviceIndependentMeasurements)
        {
            // Width and height are rounded down to whole pixels, while Top and Left keep their
            // fractions. At a density of 2.75, a height of 101.25 units gives 278.4375, which is
            // floored to 278.
            return new PlayerMeasurements
            {
                Top = deviceIndependentMeasurements.Top * Android.Content.Res.Resources.System.DisplayMetrics.Density,
                Left = deviceIndependentMeasurements.Left * Android.Content.Res.Resources.System.DisplayMetrics.Density,
                Width = Math.Floor(deviceIndependentMeasurements.Width * Android.Content.Res.Resources.System.DisplayMetrics.Density),
                Height = Math.Floor(deviceIndependentMeasurements.Height * Android.Content.Res.Resources.System.DisplayMetrics.Density)
            };
        }
        #endregion
    }
}
