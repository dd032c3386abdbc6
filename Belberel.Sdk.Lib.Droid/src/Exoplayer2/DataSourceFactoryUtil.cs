using Android.Content;
using Android.Runtime;
using Com.Google.Android.Exoplayer2.Upstream;

namespace Belberel.Sdk.Lib.Droid.Exoplayer2
{
    /// <summary>
    /// Builds the data source factories of the player; HTTP requests carry a user agent made from
    /// the prefix, e.g. "MyApp (Linux;Android 28) ExoPlayerLib/2.8".
    /// </summary>
    [Preserve(AllMembers = true)]
    public class DataSourceFactoryUtil
    {
        #region fields
        private readonly string userAgent;
        private readonly Context context;
        #endregion

        #region constructor
        public DataSourceFactoryUtil(string userAgentPrefix, Context context)
        {
            this.context = context;
            userAgent = $"{userAgentPrefix} (Linux;Android {(int)Android.OS.Build.VERSION.SdkInt}) ExoPlayerLib/2.8";
        }
        #endregion

        #region methods
        /// <summary>
        /// A null meter leaves the transfers unmeasured.
        /// </summary>
        public IDataSourceFactory BuildDataSourceFactory(DefaultBandwidthMeter bandwidthMeter)
        {
            return new DefaultDataSourceFactory(context, bandwidthMeter, BuildHttpDataSourceFactory(bandwidthMeter));
        }

        public IHttpDataSourceFactory BuildHttpDataSourceFactory(DefaultBandwidthMeter bandwidthMeter)
        {
            return new DefaultHttpDataSourceFactory(userAgent, bandwidthMeter);
        }
        #endregion
    }
}
