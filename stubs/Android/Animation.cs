// Stand-in for Mono.Android's Android.Animation: animators that run on the main looper's thread,
// frame by frame over their duration, end on their end values and tell their listeners.
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;

namespace Android.Animation
{
    /// <summary>
    /// Android's listener also has OnAnimationCancel and OnAnimationRepeat, which this stub lacks.
    /// </summary>
    public interface IAnimatorListener
    {
        void OnAnimationStart(Animator animation);
        void OnAnimationEnd(Animator animation);
    }

    public interface ITypeEvaluator
    {
        Java.Lang.Object Evaluate(float fraction, Java.Lang.Object startValue, Java.Lang.Object endValue);
    }

    public abstract class AnimatorListenerAdapter : Java.Lang.Object, IAnimatorListener
    {
        public virtual void OnAnimationStart(Animator animation) { }
        public virtual void OnAnimationEnd(Animator animation) { }
    }

    public abstract class Animator : Java.Lang.Object
    {
        protected readonly List<IAnimatorListener> listeners = new List<IAnimatorListener>();

        public void AddListener(IAnimatorListener listener) => listeners.Add(listener);

        public void RemoveAllListeners() => listeners.Clear();

        public abstract void Start();
    }

    public class ValueAnimator : Animator
    {
        public interface IAnimatorUpdateListener
        {
            void OnAnimationUpdate(ValueAnimator animation);
        }

        private readonly List<IAnimatorUpdateListener> updateListeners = new List<IAnimatorUpdateListener>();
        private ITypeEvaluator evaluator;
        private Java.Lang.Object[] values;

        public long Duration { get; private set; } = 300;
        public Java.Lang.Object AnimatedValue { get; private set; }

        public static ValueAnimator OfObject(ITypeEvaluator evaluator, params Java.Lang.Object[] values) =>
            new ValueAnimator { evaluator = evaluator, values = values };

        public ValueAnimator SetDuration(long duration)
        {
            Duration = duration;
            return this;
        }

        public void AddUpdateListener(IAnimatorUpdateListener listener) => updateListeners.Add(listener);

        public void RemoveAllUpdateListeners() => updateListeners.Clear();

        public override void Start()
        {
            var handler = new Handler(Looper.MainLooper);
            handler.Post(() =>
            {
                OnStart();
                listeners.ToList().ForEach(l => l.OnAnimationStart(this));
            });
            Task.Run(() =>
            {
                var clock = Stopwatch.StartNew();
                float fraction;
                do
                {
                    Thread.Sleep(16);
                    // The fraction is linear in elapsed time and never passes through an
                    // interpolator, unlike Android, whose default interpolator accelerates and
                    // then decelerates.
                    fraction = Duration <= 0 ? 1 : System.Math.Min(1, clock.ElapsedMilliseconds / (float)Duration);
                    float frame = fraction;
                    handler.Post(() => Animate(frame));
                }
                while (fraction < 1);
                handler.Post(() => listeners.ToList().ForEach(l => l.OnAnimationEnd(this)));
            });
        }

        protected virtual void OnStart() { }

        protected virtual void Animate(float fraction)
        {
            AnimatedValue = evaluator.Evaluate(fraction, values[0], values[values.Length - 1]);
            updateListeners.ToList().ForEach(l => l.OnAnimationUpdate(this));
        }
    }

    /// <summary>
    /// Animates the target's properties, by name, from their values at the start to the holders'
    /// last values.
    /// </summary>
    public sealed class ObjectAnimator : ValueAnimator
    {
        private Java.Lang.Object target;
        private PropertyValuesHolder[] holders;

        public static ObjectAnimator OfPropertyValuesHolder(Java.Lang.Object target, params PropertyValuesHolder[] values) =>
            new ObjectAnimator { target = target, holders = values };

        protected override void OnStart()
        {
            foreach (var holder in holders)
            {
                holder.Start = holder.Values.Length > 1 ? holder.Values[0] : (float)Property(holder).GetValue(target);
            }
        }

        protected override void Animate(float fraction)
        {
            foreach (var holder in holders)
            {
                // The target's .NET property is looked up by the exact name and moved linearly to
                // the last value, skipping any middle values; Android instead calls a setter built
                // from the name, such as setTranslationX for translationX, through its keyframes.
                Property(holder).SetValue(target, holder.Start + (fraction * (holder.Values[holder.Values.Length - 1] - holder.Start)));
            }
        }

        private System.Reflection.PropertyInfo Property(PropertyValuesHolder holder) => target.GetType().GetProperty(holder.PropertyName);
    }

    public sealed class PropertyValuesHolder : Java.Lang.Object
    {
        public string PropertyName { get; private set; }
        internal float[] Values { get; private set; }
        internal float Start { get; set; }

        public static PropertyValuesHolder OfFloat(string propertyName, params float[] values) =>
            new PropertyValuesHolder { PropertyName = propertyName, Values = values };
    }
}
