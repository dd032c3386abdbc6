using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.Runtime;
using Dordenor.Sdk.Log;

namespace Belberel.Sdk.Lib.Droid.Exoplayer2
{
    /// <summary>
    /// Downloads a DASH manifest to tell a live stream (type="dynamic") from a VOD.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class DashManifestHandler
    {
        #region fields
        private static readonly HttpClient httpClient = new HttpClient();
        #endregion

        #region properties
        public bool IsLive { get; private set; }
        #endregion

        #region methods
        /// <summary>
        /// A manifest that can't be loaded or read leaves IsLive false; the player's own load then
        /// reports the failure.
        /// </summary>
        public async Task LoadManifestAsync(string url)
        {
            try
            {
                string manifest = await httpClient.GetStringAsync(url);
                IsLive = (string)XElement.Parse(manifest).Attribute("type") == "dynamic";
            }
            catch (Exception e)
            {
                IsLive = false;
                Logger.Info($"DASH manifest {url} not loaded: {e.Message}");
            }
        }
        #endregion
    }
}
