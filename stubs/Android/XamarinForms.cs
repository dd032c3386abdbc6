// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android): Forms.Init gives
// Xamarin.Forms the device's platform services, and FormsAppCompatActivity lays the application's
// main page out on the screen.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        private static AndroidPlatformServices services;

        /// <summary>
        /// The activity and bundle are ignored here, whereas Xamarin.Forms' Android Init keeps the
        /// activity as the context for its services.
        /// </summary>
        public static void Init(Context activity, Bundle bundle)
        {
            Device.PlatformServices = services ??= new AndroidPlatformServices();
            DependencyService.Register<ISystemResourcesProvider, AndroidSystemResourcesProvider>();
        }

        private class AndroidSystemResourcesProvider : ISystemResourcesProvider
        {
            // The device's own styles; the stand-in device brings none.
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        private class AndroidPlatformServices : IPlatformServices
        {
            private static readonly HttpClient Http = new HttpClient();

            public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;

            // The stand-in device has no night mode.
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action) => new Handler(Looper.MainLooper).Post(action);

            public Ticker CreateTicker() => new AndroidTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));

            public string GetMD5Hash(string input) => GetHash(input);

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
            {
                NamedSize.Micro => 10,
                NamedSize.Caption => 12,
                NamedSize.Medium => 17,
                NamedSize.Body or NamedSize.Subtitle => 16,
                NamedSize.Large => 22,
                NamedSize.Title => 24,
                NamedSize.Header => 96,
                _ => 14,
            };

            public Color GetNamedColor(string name) =>
                typeof(Color).GetField(name, BindingFlags.Public | BindingFlags.Static)?.GetValue(null) as Color? ?? Color.Default;

            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Http.GetStreamAsync(uri, cancellationToken);

            /// <summary>
            /// On Android, Xamarin.Forms returns the app's isolated storage here and opens a URI
            /// with an intent; this stub throws for both.
            /// </summary>
            public IIsolatedStorageFile GetUserStoreForApplication() =>
                throw new NotSupportedException("The stand-in device has no application storage.");

            public void OpenUriAction(Uri uri) => throw new NotSupportedException("The stand-in device has no browser.");

            public void QuitApplication() => throw new NotSupportedException("The stand-in device cannot close the app.");

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => BeginInvokeOnMainThread(() =>
                {
                    if (callback())
                    {
                        timer.Change(interval, Timeout.InfiniteTimeSpan);
                    }
                    else
                    {
                        timer.Dispose();
                    }
                }));
                timer.Change(interval, Timeout.InfiniteTimeSpan);
            }

            // No native views here: a view's native size is the size it requests.
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
                new SizeRequest(new Size(Math.Max(view.WidthRequest, 0), Math.Max(view.HeightRequest, 0)));
        }

        /// <summary>
        /// Sends the animations a frame every 16 ms on the main thread while any is running.
        /// </summary>
        private class AndroidTicker : Ticker
        {
            private static readonly TimeSpan Frame = TimeSpan.FromMilliseconds(16);
            private int run;

            protected override void EnableTimer()
            {
                int thisRun = ++run;
                Device.StartTimer(Frame, () =>
                {
                    if (thisRun != run)
                    {
                        return false;
                    }

                    SendSignals();
                    return true;
                });
            }

            protected override void DisableTimer() => run++;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        /// <summary>
        /// Makes the application the current one and lays its main page out to the screen's size
        /// in device-independent units.
        /// </summary>
        protected void LoadApplication(Application application)
        {
            // Xamarin.Forms' Android LoadApplication builds native renderers and sets them as the
            // activity's content. This stub makes none and lays the main page out once, so a later
            // MainPage change or a rotation lays nothing out again.
            Application.SetCurrentApplication(application);
            if (application.MainPage == null)
            {
                return;
            }

            EnablePlatform(application.MainPage);
            var metrics = global::Android.Content.Res.Resources.System.DisplayMetrics;
            application.MainPage.Layout(new Rectangle(0, 0, (double)metrics.WidthPixels / metrics.Density, (double)metrics.HeightPixels / metrics.Density));
        }

        // Xamarin.Forms lays out only the elements that the platform has given a native view.
        private static void EnablePlatform(Element element)
        {
            if (element is VisualElement visualElement)
            {
                visualElement.IsPlatformEnabled = true;
            }

            foreach (Element child in ((IElementController)element).LogicalChildren)
            {
                EnablePlatform(child);
            }
        }
    }
}
