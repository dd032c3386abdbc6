// Stand-in for the Cast framework (Android.Gms.Cast.Framework): its options and the shared
// context, which finds the options provider named in the app's manifest.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Runtime;

namespace Android.Gms.Cast.Framework
{
    public interface IOptionsProvider
    {
        CastOptions GetCastOptions(Context appContext);
        IList<SessionProvider> GetAdditionalSessionProviders(Context appContext);
    }

    public abstract class SessionProvider : Java.Lang.Object
    {
    }

    public class CastOptions : Java.Lang.Object
    {
        public string ReceiverApplicationId { get; private set; }
        public bool ResumeSavedSession { get; private set; }
        public bool EnableReconnectionService { get; private set; }

        public class Builder : Java.Lang.Object
        {
            private readonly CastOptions options = new CastOptions();

            public Builder SetReceiverApplicationId(string applicationId)
            {
                options.ReceiverApplicationId = applicationId;
                return this;
            }

            public Builder SetResumeSavedSession(bool resumeSavedSession)
            {
                options.ResumeSavedSession = resumeSavedSession;
                return this;
            }

            public Builder SetEnableReconnectionService(bool enableReconnectionService)
            {
                options.EnableReconnectionService = enableReconnectionService;
                return this;
            }

            public CastOptions Build() => options;
        }
    }

    public class CastContext : Java.Lang.Object
    {
        public const string OptionsProviderClassName = "com.google.android.gms.cast.framework.OPTIONS_PROVIDER_CLASS_NAME";

        private CastContext(CastOptions castOptions) => CastOptions = castOptions;

        public CastOptions CastOptions { get; }

        /// <summary>
        /// Asks the provider that AndroidManifest.xml beside the app names, matched to a class's
        /// Java name, for the options of the application context.
        /// </summary>
        public static CastContext GetSharedInstance(Context context)
        {
            XNamespace android = "http://schemas.android.com/apk/res/android";
            string className = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml"))
                .Descendants("meta-data").First(m => (string)m.Attribute(android + "name") == OptionsProviderClassName)
                .Attribute(android + "value").Value;
            var providerType = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                .First(t => t.GetCustomAttribute<RegisterAttribute>(false)?.Name.Replace('/', '.') == className);
            var provider = (IOptionsProvider)Activator.CreateInstance(providerType);
            // Each call reads the manifest again and builds a new context, where the Cast
            // framework returns one shared instance; the provider's GetAdditionalSessionProviders
            // is never asked.
            return new CastContext(provider.GetCastOptions(context.ApplicationContext));
        }
    }
}
