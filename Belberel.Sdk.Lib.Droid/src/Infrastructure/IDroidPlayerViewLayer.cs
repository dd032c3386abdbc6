using Android.Views;
using Belberel.Sdk.Abstractions.Data;
using Belberel.Sdk.Abstractions.Infrastructure;

namespace Belberel.Sdk.Lib.Droid.Infrastructure
{
    /// <summary>
    /// A player layer shown by an Android view.
    /// </summary>
    public interface IDroidPlayerViewLayer : IPlayerViewLayer
    {
        View LayerView { get; set; }

        /// <summary>
        /// Set when the layer's view has changed and its container must lay it out again.
        /// </summary>
        bool Relayout { get; set; }

        void SetMeasurements(PlayerMeasurements nativeMeasurements, PlayerMeasurements deviceIndependentMeasurements);
    }

    /// <summary>
    /// Implemented by the application that casts, with the receiver's application id.
    /// </summary>
    public interface IChromecastApp
    {
        string CastAppId { get; }
    }
}
