/*
 * Supplies player sizes and positions, and resizes named views on the current page. Device figures
 * come straight from the injected device provider. Container figures come from finding a view by
 * name on the navigation service's current page. The first time a container is resized, its
 * measurements are stored under its name, so a later reset can restore its width and height.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Belberel.Sdk.Abstractions.Services;
using Belberel.Sdk.Abstractions.Data;
using Dordenor.Sdk.XF.Services;

namespace Belberel.Sdk.XF.Services.Implementations
{
    public class PlayerMeasurementsProvider : IPlayerMeasurementsProvider
    {
        /// <summary>
        /// Keeps the first measurements seen for each container name. Later sets never overwrite an
        /// entry, and a reset does not remove it, so every reset returns to the size from before
        /// the first change.
        /// </summary>
        private readonly IDictionary<string, PlayerMeasurements> originalContainerMeasurements = new Dictionary<string, PlayerMeasurements>();
        private readonly IDeviceXFMeasurementsProvider deviceMeasurementsProvider;
        private readonly INavigationService navigationService;

        public PlayerMeasurementsProvider(
            IDeviceXFMeasurementsProvider deviceMeasurementsProvider,
            INavigationService navigationService)
        {
            this.deviceMeasurementsProvider = deviceMeasurementsProvider;
            this.navigationService = navigationService;
        }

        public PlayerMeasurements GetDeviceMeasurements()
        {
            return deviceMeasurementsProvider.GetDeviceMeasurements();
        }

        public PlayerMeasurements GetRealDeviceMeasurements()
        {
            return deviceMeasurementsProvider.GetRealDeviceMeasurements();
        }

        public PlayerMeasurements GetContainerMeasurements(string containerName)
        {
            var container = 
                navigationService.CurrentPage
                ?.FindByName<View>(containerName);

            // Both a missing current page and an unknown name end here with default-constructed
            // measurements.
            if (container == null)
            {
                return new PlayerMeasurements();
            }

            return deviceMeasurementsProvider.GetContainerMeasurements(container);
        }

        public PlayerMeasurements GetScaledContainerMeasurements(string containerName)
        {
            var measurements = GetContainerMeasurements(containerName);
            // Height is derived from width at 16:9 and ignores the container's own height. For
            // example, a width of 320 gives a height of 320 × 9 / 16 = 180.
            return new PlayerMeasurements
            {
                Left = measurements.Left,
                Top = measurements.Top,
                Rotation = measurements.Rotation,
                Width = measurements.Width,
                Height = measurements.Width * 9.0 / 16.0
            };
        }

        public void SetContainerMeasurements(string containerName, PlayerMeasurements measurements)
        {
            var container =
                navigationService.CurrentPage
                    ?.FindByName<View>(containerName);
            if (container == null)
            {
                return;
            }

            // This is read before the size requests change below, so the stored entry reflects the
            // earlier layout.
            var containerMeasurements = deviceMeasurementsProvider.GetContainerMeasurements(container);
            if (!originalContainerMeasurements.ContainsKey(containerName))
            {
                originalContainerMeasurements.Add(containerName, containerMeasurements);
            }

            // Only width and height are applied; the Left, Top and Rotation of the argument are
            // ignored.
            container.WidthRequest = measurements.Width;
            container.HeightRequest = measurements.Height;
        }

        public void ResetContainerMeasurements(string containerName)
        {
            var container =
                navigationService.CurrentPage
                    ?.FindByName<View>(containerName);
            if (container == null)
            {
                return;
            }

            // A name never passed to SetContainerMeasurements leaves the view unchanged.
            if (originalContainerMeasurements.ContainsKey(containerName))
            {
                var originalMeasurements = originalContainerMeasurements[containerName];
                container.WidthRequest = originalMeasurements.Width;
                container.HeightRequest = originalMeasurements.Height;
            }
        }
    }
}
