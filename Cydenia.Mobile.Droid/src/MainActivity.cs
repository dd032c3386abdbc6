using System.Collections.Generic;
using Android.App;
using Android.Gms.Cast.Framework;
using Android.Media;
using Android.OS;
using Autofac;
using Belberel.Sdk.Abstractions.Controllers;
using Belberel.Sdk.Abstractions.Data;
using Belberel.Sdk.Abstractions.Infrastructure;
using Belberel.Sdk.Abstractions.Services;
using Belberel.Sdk.Lib.Droid.Infrastructure;
using Belberel.Sdk.Lib.Droid.PlayerStatesConfigurations;
using Belberel.Sdk.Lib.Droid.Services;
using Belberel.Sdk.Lib.Droid.Services.Implementations;
using Belberel.Sdk.Portable.Data;
using Belberel.Sdk.XF.Controls;
using Belberel.Sdk.XF.Resources;
using Belberel.Sdk.XF.Services.Implementations;
using Dordenor.Sdk.Abstractions.Data;
using Dordenor.Sdk.Abstractions.Services;
using Dordenor.Sdk.Log;
using Dordenor.Sdk.Portable.Infrastructure;
using Dordenor.Sdk.Services;
using Dordenor.Sdk.XF.Services;
using Dordenor.Video.Contracts;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Cydenia.Mobile.Droid
{
    /// <summary>
    /// Joins the SDK's parts and plays the DASH stream whose URL is the Intent's data.
    /// </summary>
    [Activity(Label = "Cydenia", MainLauncher = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        private static readonly Dictionary<string, string> Strings = new Dictionary<string, string>
        {
            ["sdk.noInternetConnection"] = "No internet connection",
            ["sdk.http503"] = "The service is unavailable",
        };

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Forms.Init(this, savedInstanceState);

            var displayMetrics = Android.Content.Res.Resources.System.DisplayMetrics;
            double screenWidth = (double)displayMetrics.WidthPixels / displayMetrics.Density;
            double screenHeight = (double)displayMetrics.HeightPixels / displayMetrics.Density;
            AppContainer.Container = BuildContainer(screenWidth, screenHeight);

            Logger.Info($"Cast receiver: {CastContext.GetSharedInstance(this).CastOptions?.ReceiverApplicationId}");

            string url = Intent.Data?.ToString();
            var playerContainer = new ContentView { HorizontalOptions = LayoutOptions.Fill };
            var page = new ContentPage { Content = new StackLayout { Children = { playerContainer, new MetadataRow { Description = url } } } };
            INameScope names = new NameScope();
            NameScope.SetNameScope(page, names);
            names.RegisterName(PlayerLayerName.ContainerLayer, playerContainer);
            LoadApplication(new Xamarin.Forms.Application
            {
                Resources = new AppTheme(new Dictionary<string, object> { ["PrimaryColor"] = Color.FromHex("#0A84FF") }),
                MainPage = page
            });

            if (string.IsNullOrWhiteSpace(url))
            {
                Logger.Info("No stream URL given");
                Finish();
                return;
            }

            var playerLogic = AppContainer.Container.Resolve<IPlayerLogic>();
            var container = new PlayerContainer(this, playerLogic);
            container.ShowPlayer();
            var deviceIndependentMeasurements = AppContainer.Container.Resolve<IPlayerMeasurementsProvider>().GetScaledContainerMeasurements(PlayerLayerName.ContainerLayer);
            var nativeMeasurements = AppContainer.Container.Resolve<IPlayerMeasurementsCalculator>().GetNativeMeasurements(deviceIndependentMeasurements);
            ((IDroidPlayerViewLayer)container.PlayerLayersDictionary[PlayerLayerName.StreamLayer]).SetMeasurements(nativeMeasurements, deviceIndependentMeasurements);

            await playerLogic.PlayAsync(url, StreamType.Dash, null);
        }

        private static IContainer BuildContainer(double screenWidth, double screenHeight)
        {
            var builder = new ContainerBuilder();

            // The outside SDK's services
            builder.RegisterInstance(new AppSettings { AppName = "Cydenia", Environment = "prod" });
            builder.RegisterInstance(new StringsService(Strings)).As<IStringsService>();
            builder.RegisterInstance(new StatusBarService(24)).As<IStatusBarService>();
            builder.RegisterInstance(new ConfigurationContainer<BelberelSdkConfiguration>(new BelberelSdkConfiguration())).As<IConfigurationContainer<BelberelSdkConfiguration>>();
            builder.RegisterInstance(new ScreenDimensionsManager(screenWidth, screenHeight)).As<IScreenDimensionsManager>();
            builder.RegisterInstance(new NavigationService()).As<INavigationService>();
            builder.RegisterInstance(new DeviceXFMeasurementsProvider(new Size(screenWidth, screenHeight), new Size(screenWidth, screenHeight))).As<IDeviceXFMeasurementsProvider>();

            // The SDK
            builder.RegisterType<DroidPlayerLogic>().As<IPlayerLogic>().SingleInstance();
            builder.RegisterType<DroidErrorParser>().As<IErrorParser>().SingleInstance();
            builder.RegisterType<DroidCredentialsService>().As<ICredentialsService>();
            builder.RegisterType<ExoPlayerViewProvider>().As<IExoPlayerViewProvider>();
            builder.RegisterType<PlayerMeasurementsCalculator>().As<IPlayerMeasurementsCalculator>();
            builder.RegisterType<PlayerMeasurementsProvider>().As<IPlayerMeasurementsProvider>().SingleInstance();
            builder.RegisterType<PlayerFloatingStateConfiguration>().As<PlayerStateConfiguration>();
            builder.RegisterType<PlayerFloatingHiddenLeftStateConfiguration>().As<PlayerStateConfiguration>();
            builder.RegisterType<PlayerFloatingHiddenRightStateConfiguration>().As<PlayerStateConfiguration>();
            builder.RegisterType<PlayerFullscreenPhoneStateConfiguration>().As<PlayerStateConfiguration>();

            // What the SDK's caller hands in
            builder.RegisterType<PlayerController>().As<IPlayerController>().SingleInstance();
            builder.RegisterType<PlayerErrorHandler>().As<IPlayerErrorHandler>();
            builder.RegisterType<TrackersManager>().As<ITrackersManager>().SingleInstance();
            builder.RegisterType<PlayerViewLayer>().As<IDroidPlayerViewLayer>().SingleInstance();
            builder.RegisterType<AudioFocusListener>().As<AudioManager.IOnAudioFocusChangeListener>();
            return builder.Build();
        }
    }
}
