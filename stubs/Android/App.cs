// Stand-in for Mono.Android's Android.App, Android.Content, Android.Views, Android.Widget,
// Android.Net and Android.Text, and for Plugin.CurrentActivity and Plugin.DeviceInfo: the running
// application, its activity, its resources and its views, on a phone.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Android.Runtime;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string AudioService = "audio";

        public Context() { }
        public Context(IntPtr javaReference, JniHandleOwnership transfer) { }

        /// <summary>
        /// The running application, or this context when no application runs.
        /// </summary>
        public virtual Context ApplicationContext => Android.App.Application.Context ?? this;

        /// <summary>
        /// The application's files folder.
        /// </summary>
        public virtual string FilesDir => Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "files")).FullName;

        /// <summary>
        /// Only the audio service is known here and any other name gives null, where Android
        /// returns the matching system service.
        /// </summary>
        public virtual Java.Lang.Object GetSystemService(string name) =>
            name == AudioService ? new Android.Media.AudioManager() : null;
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper() { }
        public ContextWrapper(IntPtr javaReference, JniHandleOwnership transfer) { }

        public Context BaseContext { get; } = new Context();
    }

    public class Intent : Java.Lang.Object
    {
        public Android.Net.Uri Data { get; set; }
    }

    namespace Res
    {
        public class Resources : Java.Lang.Object
        {
            public static Resources System { get; } = new Resources();

            public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
        }
    }
}

namespace Android.App
{
    using Android.Content;
    using Android.OS;
    using Android.Views;

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public string Label { get; set; }
    }

    public class Application : ContextWrapper
    {
        public Application() { }
        public Application(IntPtr javaReference, JniHandleOwnership transfer) { }

        /// <summary>
        /// The running application, which the launcher sets; a test may set it.
        /// </summary>
        public static Context Context { get; set; }

        public virtual void OnCreate() { }
    }

    public class Activity : ContextWrapper
    {
        private readonly ManualResetEventSlim finished = new ManualResetEventSlim();

        public Intent Intent { get; set; }
        public LayoutInflater LayoutInflater => new LayoutInflater(this);
        public bool IsFinishing => finished.IsSet;

        public void RunOnUiThread(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread)
            {
                action();
            }
            else
            {
                new Handler(Looper.MainLooper).Post(action);
            }
        }

        /// <summary>
        /// Finishing only sets the flag that the launcher waits on; no OnPause, OnStop or OnDestroy
        /// runs, unlike Android.
        /// </summary>
        public virtual void Finish() => finished.Set();

        internal void WaitUntilFinished() => finished.Wait();

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }

        internal void Start()
        {
            OnCreate(null);
            OnStart();
            OnResume();
        }
    }

    public class Fragment : Java.Lang.Object
    {
        protected Fragment() { }
        protected Fragment(IntPtr javaReference, JniHandleOwnership transfer) { }
    }

    /// <summary>
    /// The device's part in starting an app: it creates the [Application] class and the main
    /// launcher activity with an Intent whose data is the first argument, starts the activity on the
    /// main looper and waits until it finishes.
    /// </summary>
    public static class Launcher
    {
        public static int Run(Assembly app, string[] args)
        {
            var types = app.GetTypes();
            var application = (Application)Activator.CreateInstance(types.First(t => t.GetCustomAttribute<ApplicationAttribute>() != null));
            var activity = (Activity)Activator.CreateInstance(types.First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true));
            activity.Intent = new Intent { Data = args.Length > 0 ? Android.Net.Uri.Parse(args[0]) : null };
            Application.Context = application;
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity;
            new Handler(Looper.MainLooper).Post(() =>
            {
                application.OnCreate();
                activity.Start();
            });
            activity.WaitUntilFinished();
            return 0;
        }
    }
}

namespace Android.Views
{
    using Android.Content;

    public class View : Java.Lang.Object
    {
        public View(Context context) => Context = context;

        public Context Context { get; }
        public float TranslationX { get; set; }
        public float TranslationY { get; set; }
        public float ScaleX { get; set; } = 1;
        public float ScaleY { get; set; } = 1;
        public float Rotation { get; set; }
        public bool IsFocused { get; private set; }

        /// <summary>
        /// RequestFocus always succeeds here, while Android returns false when the view cannot take
        /// focus.
        /// </summary>
        public bool RequestFocus() => IsFocused = true;
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context) { }

        public System.Collections.Generic.List<View> Children { get; } = new System.Collections.Generic.List<View>();
        public bool ClipChildren { get; private set; } = true;

        public void AddView(View child) => Children.Add(child);

        public void SetClipChildren(bool clipChildren) => ClipChildren = clipChildren;
    }

    /// <summary>
    /// Builds the views of a layout resource: the id's name comes from a Resource class's constant,
    /// the file from Resources/layout beside the assembly and each view's class from its Java name.
    /// </summary>
    public class LayoutInflater : Java.Lang.Object
    {
        private readonly Context context;

        public LayoutInflater(Context context) => this.context = context;

        public View Inflate(int resource, ViewGroup root)
        {
            var types = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes()).ToList();
            string name = types.Where(t => t.FullName.EndsWith("Resource+Layout"))
                .SelectMany(t => t.GetFields()).First(f => f.IsLiteral && (int)f.GetRawConstantValue() == resource).Name;
            var view = Build(XElement.Load(Path.Combine(AppContext.BaseDirectory, "Resources", "layout", name + ".xml")), types);
            // The inflated view is returned even when a root is given, whereas Android's Inflate
            // then returns the root.
            root?.AddView(view);
            return view;
        }

        private View Build(XElement element, System.Collections.Generic.List<Type> types)
        {
            string javaName = element.Name.LocalName.Contains('.') ? element.Name.LocalName : "android.widget." + element.Name.LocalName;
            var type = types.First(t => t.GetCustomAttribute<RegisterAttribute>(false)?.Name == javaName.Replace('.', '/'));
            // The element's attributes, such as ids and layout parameters, are ignored here,
            // unlike Android, which applies them to the view.
            var view = (View)Activator.CreateInstance(type, context);
            foreach (var child in element.Elements())
            {
                ((ViewGroup)view).AddView(Build(child, types));
            }

            return view;
        }
    }
}

namespace Android.Widget
{
    [Register("android/widget/FrameLayout")]
    public class FrameLayout : Android.Views.ViewGroup
    {
        public FrameLayout(Android.Content.Context context) : base(context) { }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string uriString;

        private Uri(string uriString) => this.uriString = uriString;

        public static Uri Parse(string uriString) => new Uri(uriString);

        /// <summary>
        /// System.Uri gives the path still percent-encoded, while Android's Uri.Path is decoded.
        /// </summary>
        public string Path => new System.Uri(uriString).AbsolutePath;

        public override string ToString() => uriString;
    }
}

namespace Android.Text
{
    public static class TextUtils
    {
        public static bool IsEmpty(string text) => string.IsNullOrEmpty(text);
    }
}

namespace Plugin.CurrentActivity
{
    public class CrossCurrentActivity
    {
        public static CrossCurrentActivity Current { get; } = new CrossCurrentActivity();

        public Android.App.Activity Activity { get; set; }
    }
}

namespace Plugin.DeviceInfo
{
    public class CrossDeviceInfo
    {
        public static CrossDeviceInfo Current { get; } = new CrossDeviceInfo();

        /// <summary>
        /// The kind of device, a phone; a test may set it.
        /// </summary>
        public Abstractions.Idiom Idiom { get; set; } = Abstractions.Idiom.Phone;
    }

    namespace Abstractions
    {
        public enum Idiom
        {
            Phone,
            Tablet,
            TV,
        }
    }
}
