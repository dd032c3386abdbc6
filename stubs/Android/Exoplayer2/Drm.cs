// Stand-in for ExoPlayer 2.8's binding: DRM on a device whose MediaDrm knows Widevine only, with
// licences requested over HTTP.
using System.Collections.Generic;
using Android.OS;
using Com.Google.Android.Exoplayer2.Upstream;
using Java.Util;

namespace Com.Google.Android.Exoplayer2.Drm
{
    public interface IDrmSessionManager
    {
        /// <summary>
        /// Opens a session for the content's DRM schemes, with their init data.
        /// </summary>
        void AcquireSession(IDictionary<UUID, byte[]> schemeData);
    }

    public interface IMediaDrmCallback
    {
        byte[] ExecuteKeyRequest(UUID uuid, byte[] request);
    }

    public sealed class FrameworkMediaDrm : Java.Lang.Object
    {
        private FrameworkMediaDrm() { }

        public static FrameworkMediaDrm NewInstance(UUID uuid) =>
            C.WidevineUuid.Equals(uuid) ? new FrameworkMediaDrm() : throw new UnsupportedDrmException(UnsupportedDrmException.ReasonUnsupportedScheme);

        /// <summary>
        /// The challenge for the init data, which the licence server answers.
        /// </summary>
        public byte[] GetKeyRequest(byte[] initData) => initData;
    }

    /// <summary>
    /// POSTs key requests to the licence URL with the key request properties as headers.
    /// </summary>
    public class HttpMediaDrmCallback : Java.Lang.Object, IMediaDrmCallback
    {
        private readonly string defaultLicenseUrl;
        private readonly IHttpDataSourceFactory dataSourceFactory;
        private readonly Dictionary<string, string> keyRequestProperties = new Dictionary<string, string>();

        public HttpMediaDrmCallback(string defaultLicenseUrl, IHttpDataSourceFactory dataSourceFactory)
        {
            this.defaultLicenseUrl = defaultLicenseUrl;
            this.dataSourceFactory = dataSourceFactory;
        }

        public void SetKeyRequestProperty(string name, string value) => keyRequestProperties[name] = value;

        public byte[] ExecuteKeyRequest(UUID uuid, byte[] request)
        {
            var dataSource = dataSourceFactory.CreateDataSource();
            foreach (var property in keyRequestProperties)
            {
                dataSource.SetRequestProperty(property.Key, property.Value);
            }

            return dataSource.Load(new DataSpec(global::Android.Net.Uri.Parse(defaultLicenseUrl), request));
        }
    }

    public class DefaultDrmSessionManager : Java.Lang.Object, IDrmSessionManager
    {
        public interface IEventListener
        {
            void OnDrmKeysLoaded();
            void OnDrmSessionManagerError(Java.Lang.Exception e);
        }

        private readonly UUID uuid;
        private readonly FrameworkMediaDrm mediaDrm;
        private readonly IMediaDrmCallback callback;
        private readonly Handler eventHandler;
        private readonly IEventListener eventListener;

        public DefaultDrmSessionManager(UUID uuid, FrameworkMediaDrm mediaDrm, IMediaDrmCallback callback, IDictionary<string, string> optionalKeyRequestParameters, Handler eventHandler, IEventListener eventListener)
        {
            this.uuid = uuid;
            this.mediaDrm = mediaDrm;
            this.callback = callback;
            this.eventHandler = eventHandler;
            this.eventListener = eventListener;
        }

        /// <summary>
        /// Requests the licence when the content is protected by this manager's scheme.
        /// </summary>
        public void AcquireSession(IDictionary<UUID, byte[]> schemeData)
        {
            if (!schemeData.TryGetValue(uuid, out var initData))
            {
                return;
            }

            try
            {
                callback.ExecuteKeyRequest(uuid, mediaDrm.GetKeyRequest(initData));
                eventHandler.PostOrRun(() => eventListener?.OnDrmKeysLoaded());
            }
            catch (Java.Lang.Exception e)
            {
                eventHandler.PostOrRun(() => eventListener?.OnDrmSessionManagerError(e));
                throw;
            }
        }
    }
}
