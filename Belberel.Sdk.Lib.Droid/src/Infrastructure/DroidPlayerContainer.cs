/*
 * Base fragment for a player container that moves, scales and rotates its FrameLayout root.
 * SetTransform applies a PlayerTransform at once, while AnimateTransformAsync reaches it through
 * an ObjectAnimator. Both record the transform so that GetTransform can return it. Subclasses must
 * assign frameLayout before either method is called, and they supply ShowPlayer and DestroyPlayer.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Runtime;
using Android.Widget;
using Belberel.Sdk.Abstractions.Data;
using Belberel.Sdk.Abstractions.Infrastructure;
using Belberel.Sdk.Lib.Droid.Infrastructure;
using Android.Animation;
using System.Collections.Generic;
using Android.Views;
using Belberel.Sdk.Lib.Droid.Extensions;

namespace Belberel.Sdk.Lib.Droid.Infrastructure
{
    [Preserve(AllMembers = true)]
    public abstract class DroidPlayerContainer : Fragment, IPlayerContainer
    {
        #region fields
        // represents layout of fragment
        protected FrameLayout frameLayout;

        // represents transformation state of DroidPlayerContainer
        PlayerTransform playerTransform;
        #endregion

        #region constructor
        protected DroidPlayerContainer() { }
        /// <summary>
        /// The Xamarin runtime uses this constructor to wrap an existing Java instance.
        /// </summary>
        protected DroidPlayerContainer(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        #endregion

        #region properties
        public IDictionary<string, IPlayerViewLayer> PlayerLayersDictionary { get; protected set; }
        public IPlayerConfiguration PlayerConfiguration { get; protected set; }
        public string CurrentPlayerState { get; set; }
        public bool IsActive { get; set; }
        #endregion

        #region abstract/virtual methods
        public abstract void ShowPlayer();
        public abstract void DestroyPlayer();

        /// <summary>
        /// The default ignores the requested state and completes at once; a subclass may override
        /// it to react to state changes.
        /// </summary>
        public virtual Task SetTransformAsync(string expectedPlayerState)
        {
            return Task.FromResult(0);
        }
        #endregion

        #region implemented methods

        /// <summary>
        /// The transform that SetTransform or AnimateTransformAsync last applied, or null before
        /// either.
        /// </summary>
        public PlayerTransform GetTransform() => playerTransform;

        public void SetTransform(PlayerTransform playerTransform)
        {
            // The double values are narrowed to float for the Android view properties.
            frameLayout.TranslationX = (float)playerTransform.TranslationX;
            frameLayout.TranslationY = (float)playerTransform.TranslationY;
            frameLayout.ScaleX = (float)playerTransform.ScaleX;
            frameLayout.ScaleY = (float)playerTransform.ScaleY;
            frameLayout.Rotation = (float)playerTransform.Rotation;
            // The transform is stored after the view is updated, so the stored value matches what
            // is on screen.
            this.playerTransform = playerTransform;
        }

        public async Task AnimateTransformAsync(PlayerTransform transform, double duration)
        {
            // Each holder has a single target value, so the animation runs from the view's current
            // value to that target. Each property name is taken from the matching PlayerTransform
            // member.
            PropertyValuesHolder translationXPVH = PropertyValuesHolder.OfFloat(nameof(playerTransform.TranslationX), new float[] { (float)transform.TranslationX });
            PropertyValuesHolder translationYPVH = PropertyValuesHolder.OfFloat(nameof(playerTransform.TranslationY), new float[] { (float)transform.TranslationY });
            PropertyValuesHolder scaleXPVH = PropertyValuesHolder.OfFloat(nameof(playerTransform.ScaleX), new float[] { (float)transform.ScaleX });
            PropertyValuesHolder scaleYPVH = PropertyValuesHolder.OfFloat(nameof(playerTransform.ScaleY), new float[] { (float)transform.ScaleY });
            PropertyValuesHolder rotationPVH = PropertyValuesHolder.OfFloat(nameof(playerTransform.Rotation), new float[] { (float)transform.Rotation });
            ObjectAnimator animator = ObjectAnimator.OfPropertyValuesHolder(frameLayout, translationXPVH, translationYPVH, scaleXPVH, scaleYPVH, rotationPVH);
            // The duration is given in seconds and converted to milliseconds; for example, 0.25
            // becomes 250.
            animator.SetDuration((long)(1000 * duration));

            await animator.StartAsync();
            // The transform is recorded only after the awaited StartAsync returns, so until then
            // GetTransform still gives the earlier transform.
            playerTransform = transform;

            // Listeners are removed before Dispose releases the Java animator.
            animator.RemoveAllListeners();
            animator.RemoveAllUpdateListeners();
            animator.Dispose();
        }
        #endregion
    }
}
