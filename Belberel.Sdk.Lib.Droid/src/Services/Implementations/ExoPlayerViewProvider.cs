/*
 * Inflates a new ExoPlayer PlayerView from the SDK's layout, using the current activity's inflater
 * and no parent view.
 */
using Android.Runtime;
using Android.Views;
using Com.Google.Android.Exoplayer2.UI;
using Plugin.CurrentActivity;

namespace Belberel.Sdk.Lib.Droid.Services.Implementations
{
    [Preserve(AllMembers = true)]
    public class ExoPlayerViewProvider : IExoPlayerViewProvider
    {
        public PlayerView GetExoPlayerView()
        {
            // Returns null if the layout's root is not a PlayerView.
            return CrossCurrentActivity.Current.Activity.LayoutInflater.Inflate(Resource.Layout.belberel_exo_player_view, null) as PlayerView;
        }
    }
}
