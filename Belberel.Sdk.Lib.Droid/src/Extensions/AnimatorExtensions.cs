using System;
using System.Threading.Tasks;
using Android.Animation;

namespace Belberel.Sdk.Lib.Droid.Extensions
{
    public static class AnimatorExtensions
    {
        /// <summary>
        /// Starts the animator; the task completes when the animation ends.
        /// </summary>
        public static Task StartAsync(this Animator animator)
        {
            var animationEnded = new TaskCompletionSource<bool>();
            animator.AddListener(new AnimationEndListener(() => animationEnded.TrySetResult(true)));
            animator.Start();
            return animationEnded.Task;
        }

        private class AnimationEndListener : AnimatorListenerAdapter
        {
            private readonly Action onEnd;

            public AnimationEndListener(Action onEnd) => this.onEnd = onEnd;

            public override void OnAnimationEnd(Animator animation) => onEnd();
        }
    }
}
