// Stand-in for Mono.Android's Android.OS and Android.Util: the device's main thread, its version
// and its display.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        JellyBean = 16,
        JellyBeanMr2 = 18,
        Lollipop = 21,
        M = 23,
        O = 26,
        P = 28,
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// The device's API level; a test may set it.
            /// </summary>
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.P;
        }
    }

    public class Bundle : Java.Lang.Object
    {
    }

    /// <summary>
    /// Runs posted work in order on one thread of its own.
    /// </summary>
    public sealed class Looper : Java.Lang.Object
    {
        private static readonly Lazy<Looper> mainLooper = new Lazy<Looper>(() => new Looper());
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private readonly Thread thread;

        private Looper()
        {
            // Android's main looper serves the app's own main thread, not a background thread made
            // for it.
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public static Looper MainLooper => mainLooper.Value;

        public bool IsCurrentThread => Thread.CurrentThread == thread;

        internal void Post(Action action) => queue.Add(action);

        private void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(this));
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try
                {
                    // An exception from posted work is written to the error stream and the loop
                    // goes on, whereas on Android it would end the app.
                    action();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                }
            }
        }

        private sealed class LooperSynchronizationContext : SynchronizationContext
        {
            private readonly Looper looper;

            public LooperSynchronizationContext(Looper looper) => this.looper = looper;

            public override void Post(SendOrPostCallback d, object state) => looper.Post(() => d(state));
        }
    }

    internal static class HandlerExtensions
    {
        /// <summary>
        /// Runs the action through the handler, or at once where there is none.
        /// </summary>
        internal static void PostOrRun(this Handler handler, Action action)
        {
            if (handler == null)
            {
                action();
            }
            else
            {
                handler.Post(action);
            }
        }
    }

    public class Handler : Java.Lang.Object
    {
        private readonly Looper looper;

        public Handler(Looper looper) => this.looper = looper;

        public bool Post(Action action)
        {
            looper.Post(action);
            return true;
        }
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// These are fixed values in this stub; Android fills them from the display.
        /// </summary>
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 1920;
        public float Density { get; set; } = 2.75f;
    }
}
