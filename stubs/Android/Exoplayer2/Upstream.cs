// Stand-in for ExoPlayer 2.8's binding: the data sources through which the player loads what it
// plays, over HTTP, and the bandwidth meter that watches them.
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;

namespace Com.Google.Android.Exoplayer2.Upstream
{
    public class DataSpec
    {
        public DataSpec(global::Android.Net.Uri uri, byte[] postBody = null)
        {
            Uri = uri;
            PostBody = postBody;
        }

        public global::Android.Net.Uri Uri { get; }
        public byte[] PostBody { get; }
    }

    public interface ITransferListener
    {
        void OnTransferEnd(long bytes, long elapsedMs);
    }

    public interface IDataSource
    {
        /// <summary>
        /// The whole body at the spec's URI.
        /// </summary>
        byte[] Load(DataSpec dataSpec);
    }

    public interface IHttpDataSource : IDataSource
    {
        void SetRequestProperty(string name, string value);
    }

    public interface IDataSourceFactory
    {
        IDataSource CreateDataSource();
    }

    public interface IHttpDataSourceFactory : IDataSourceFactory
    {
        new IHttpDataSource CreateDataSource();
    }

    /// <summary>
    /// Estimates the bitrate from the transfers it is told of.
    /// </summary>
    public class DefaultBandwidthMeter : Java.Lang.Object, ITransferListener
    {
        public long BitrateEstimate { get; private set; }

        /// <summary>
        /// Only the last transfer counts in this stub. For example, 1,000,000 bytes in 2,000 ms
        /// gives 4,000,000 bits per second, and a transfer of 0 ms is treated as 1 ms. ExoPlayer's
        /// meter takes a weighted percentile over many samples.
        /// </summary>
        public void OnTransferEnd(long bytes, long elapsedMs) => BitrateEstimate = bytes * 8000 / System.Math.Max(1, elapsedMs);
    }

    public class DefaultDataSourceFactory : Java.Lang.Object, IDataSourceFactory
    {
        private readonly IDataSourceFactory baseDataSourceFactory;

        /// <summary>
        /// The context and the listener are ignored in this stub, and every URI goes to the base
        /// factory. ExoPlayer's DefaultDataSource itself reads file, asset and content URIs.
        /// </summary>
        public DefaultDataSourceFactory(global::Android.Content.Context context, ITransferListener listener, IDataSourceFactory baseDataSourceFactory)
        {
            this.baseDataSourceFactory = baseDataSourceFactory;
        }

        public IDataSource CreateDataSource() => baseDataSourceFactory.CreateDataSource();
    }

    public class DefaultHttpDataSourceFactory : Java.Lang.Object, IHttpDataSourceFactory
    {
        public DefaultHttpDataSourceFactory(string userAgent, ITransferListener listener)
        {
            UserAgent = userAgent;
            Listener = listener;
        }

        public string UserAgent { get; }
        public ITransferListener Listener { get; }

        public IHttpDataSource CreateDataSource() => new DefaultHttpDataSource(UserAgent, Listener);

        IDataSource IDataSourceFactory.CreateDataSource() => CreateDataSource();
    }

    /// <summary>
    /// GETs the URI, or POSTs the spec's body, with the user agent, the request properties and the
    /// cookies of the process-wide cookie manager.
    /// </summary>
    public class DefaultHttpDataSource : IHttpDataSource
    {
        private readonly string userAgent;
        private readonly ITransferListener listener;
        private readonly Dictionary<string, string> requestProperties = new Dictionary<string, string>();

        public DefaultHttpDataSource(string userAgent, ITransferListener listener)
        {
            this.userAgent = userAgent;
            this.listener = listener;
        }

        public void SetRequestProperty(string name, string value) => requestProperties[name] = value;

        public byte[] Load(DataSpec dataSpec)
        {
            var handler = new HttpClientHandler();
            if (Java.Net.CookieHandler.Default is Java.Net.CookieManager cookieManager)
            {
                handler.CookieContainer = cookieManager.Cookies;
            }

            using (var client = new HttpClient(handler))
            using (var request = new HttpRequestMessage(dataSpec.PostBody == null ? HttpMethod.Get : HttpMethod.Post, dataSpec.Uri.ToString()))
            {
                request.Headers.TryAddWithoutValidation("User-Agent", userAgent);
                foreach (var property in requestProperties)
                {
                    request.Headers.TryAddWithoutValidation(property.Key, property.Value);
                }

                if (dataSpec.PostBody != null)
                {
                    request.Content = new ByteArrayContent(dataSpec.PostBody);
                }

                var clock = Stopwatch.StartNew();
                HttpResponseMessage response;
                try
                {
                    response = client.SendAsync(request).GetAwaiter().GetResult();
                }
                catch (HttpRequestException)
                {
                    throw new HttpDataSourceException("Unable to connect to " + dataSpec.Uri, dataSpec);
                }

                if (!response.IsSuccessStatusCode)
                {
                    throw new HttpDataSourceInvalidResponseCodeException((int)response.StatusCode, dataSpec);
                }

                var body = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                listener?.OnTransferEnd(body.Length, clock.ElapsedMilliseconds);
                return body;
            }
        }
    }
}
