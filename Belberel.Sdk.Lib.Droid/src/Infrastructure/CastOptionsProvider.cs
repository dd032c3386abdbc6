/*
 * Supplies Google Cast options when the Cast framework asks for them, taking the receiver
 * application id from the application context. Saved sessions resume, the reconnection service is
 * enabled, and no extra session providers are offered.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Gms.Cast.Framework;
using Android.Runtime;

namespace Belberel.Sdk.Lib.Droid.Infrastructure
{
    /// <summary>
    /// The fixed Java class name lets the provider be found by a known name instead of a generated
    /// one.
    /// </summary>
    [Register("Belberel/Sdk/Lib/Droid/Infrastructure/" + nameof(CastOptionsProvider))]
    [Preserve(AllMembers = true)]
    public class CastOptionsProvider: Java.Lang.Object, IOptionsProvider
    {
        public IList<SessionProvider> GetAdditionalSessionProviders(Context appContext)
        {
            return null;
        }

        public CastOptions GetCastOptions(Context appContext)
        {
            CastOptions castOptions = null;

            // Only an application context that implements IChromecastApp yields options; any other
            // context gets null.
            if (appContext is IChromecastApp chromecastApp)
            {
                castOptions = new CastOptions.Builder()
               .SetResumeSavedSession(true)
               .SetEnableReconnectionService(true)
               .SetReceiverApplicationId(chromecastApp.CastAppId)
               .Build();
            }
            return castOptions;
        }
    }
}
