using System;
using Android.App;
using Android.Runtime;
using Belberel.Sdk.Lib.Droid.Infrastructure;

namespace Cydenia.Mobile.Droid
{
    [Application]
    public class MainApplication : Application, IChromecastApp
    {
        /// <summary>
        /// The Cast receiver that the app casts to.
        /// </summary>
        private const string ReceiverApplicationId = "CC1AD845";

        public MainApplication() { }
        public MainApplication(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public string CastAppId => ReceiverApplicationId;
    }
}
