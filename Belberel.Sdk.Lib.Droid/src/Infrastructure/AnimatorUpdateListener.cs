/*
 * Interpolates the player's width and height during an Android value animation and passes each
 * intermediate size to a player view layer. The constructor stores the start size and the width
 * and height differences to the end size. On every animator tick, OnAnimationUpdate scales those
 * differences by the animator's current value and calls SetMeasurements on the layer.
 */
using System;
using Android.Animation;
using Android.Runtime;
using Belberel.Sdk.Abstractions.Data;
using Belberel.Sdk.Abstractions.Infrastructure;
using Belberel.Sdk.Abstractions.Services;
using Belberel.Sdk.Lib.Droid.Infrastructure;
using Belberel.Sdk.Portable.Utils;

namespace Belberel.Sdk.Lib.Droid.Infrastructure
{
    [Preserve(AllMembers = true)]
    public class AnimatorUpdateListener : Java.Lang.Object, ValueAnimator.IAnimatorUpdateListener
    {
        #region fields
        private readonly IDroidPlayerViewLayer view;
        private readonly PlayerMeasurements startingMeasurements;
        
        /// <summary>
        /// Ending width minus starting width, so it is negative when the player shrinks.
        /// </summary>
        private readonly double widthDifference;
        private readonly double heightDifference;
        #endregion

        #region constructor
        public AnimatorUpdateListener(PlayerMeasurements startingMeasurements, PlayerMeasurements endingMeasurements, IDroidPlayerViewLayer view)
        {
            this.startingMeasurements = startingMeasurements;
            this.widthDifference = endingMeasurements.Width - startingMeasurements.Width;
            this.heightDifference = endingMeasurements.Height - startingMeasurements.Height;
            this.view = view;
        }
        #endregion

        #region methods
        public void OnAnimationUpdate(ValueAnimator valueAnimator)
        {
            // The animated value is cast to double and used as a fraction. With a start width of
            // 360, an end width of 180 and a value of 0.5, the width is 360 + 0.5 × -180 = 270.
            PlayerMeasurements currentMeasurements = new PlayerMeasurements
            {
                Width = startingMeasurements.Width + ((double)valueAnimator.AnimatedValue * widthDifference),
                Height = startingMeasurements.Height + ((double)valueAnimator.AnimatedValue * heightDifference),
            };

            // The same measurements object is passed as both arguments.
            view.SetMeasurements(currentMeasurements, currentMeasurements);
        }
        #endregion
    }
}
