/*
 * Exercises the Forms layer on Android: measuring, resizing and restoring a named player
 * container, an app theme of colors, paddings, converters and animated styles, and the MetadataRow
 * label. Forms is initialised once by the static constructor, and a test that needs a page loads
 * it through a new AppActivity. Work on views goes to the main thread through OnMain, and
 * animations are awaited by polling with Until.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Android.Content.Res;
using Autofac;
using Belberel.Sdk.Abstractions.Data;
using Belberel.Sdk.XF.Controls;
using Belberel.Sdk.XF.Resources;
using Belberel.Sdk.XF.Services.Implementations;
using Dordenor.Sdk.Abstractions.Services;
using Dordenor.Sdk.Portable.Infrastructure;
using Dordenor.Sdk.Services;
using Dordenor.Sdk.XF.Controls;
using Dordenor.Sdk.XF.Converters;
using Dordenor.Sdk.XF.Services;
using Dordenor.Sdk.XF.Tiles;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Belberel.Sdk.Tests
{
    public class XamarinFormsTests
    {
        private class AppActivity : FormsAppCompatActivity
        {
            public void Start(Application application)
            {
                // Forms is initialised again with this activity before the application is loaded
                // into it.
                Forms.Init(this, null);
                LoadApplication(application);
            }
        }

        static XamarinFormsTests() => Forms.Init(new AppActivity(), null);

        // Forms code runs on the main thread, as on the device.
        private static Task OnMain(Action action) => Device.InvokeOnMainThreadAsync(action);

        private static async Task Until(Func<bool> condition)
        {
            // Up to 300 checks 10 ms apart, about three seconds in all.
            for (int i = 0; i < 300 && !condition(); i++)
            {
                await Task.Delay(10);
            }
            // Checked once more after the loop, so a success on the last delay still passes.
            Assert.True(condition());
        }

        [Fact]
        public async Task J14_MeasureFormsContainers()
        {
            var metrics = Resources.System.DisplayMetrics;
            (metrics.WidthPixels, metrics.HeightPixels, metrics.Density) = (1080, 1920, 3);
            var player = new BoxView { WidthRequest = 320, HeightRequest = 240, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start };
            var page = new ContentPage { Padding = new Thickness(10, 20, 0, 0), Content = player };
            INameScope names = new NameScope();
            NameScope.SetNameScope(page, names);
            // The provider finds the container by this name through the page's name scope.
            names.RegisterName("Player", player);
            // The device size has 616 height and the real size 640, and each getter below returns
            // its own pair.
            var provider = new PlayerMeasurementsProvider(new DeviceXFMeasurementsProvider(new Size(360, 616), new Size(360, 640)), new NavigationService());
            await OnMain(() => new AppActivity().Start(new Application { MainPage = page }));

            var device = provider.GetDeviceMeasurements();
            var real = provider.GetRealDeviceMeasurements();
            Assert.Equal((360.0, 616.0, 360.0, 640.0), (device.Width, device.Height, real.Width, real.Height));
            var container = provider.GetContainerMeasurements("Player");
            // Left and top come from the page padding of 10 and 20; the size is the requested 320
            // by 240.
            Assert.Equal((10.0, 20.0, 320.0, 240.0), (container.Left, container.Top, container.Width, container.Height));
            var scaled = provider.GetScaledContainerMeasurements("Player");
            // Only the height differs from the unscaled result, 180 against 240.
            Assert.Equal((10.0, 20.0, 320.0, 180.0), (scaled.Left, scaled.Top, scaled.Width, scaled.Height));
            // An unregistered name yields zero width instead of an exception.
            Assert.Equal(0, provider.GetContainerMeasurements("Unknown").Width);

            // The page relays the player out at 200 wide before the second Set; Reset still goes back
            // to the size before the first.
            double widthAfterFirstSet = 0;
            await OnMain(() =>
            {
                provider.SetContainerMeasurements("Player", new PlayerMeasurements { Width = 200, Height = 100 });
                // Read between the two Set calls within the same main-thread call.
                widthAfterFirstSet = player.Width;
                provider.SetContainerMeasurements("Player", new PlayerMeasurements { Width = 300, Height = 150 });
            });
            Assert.Equal((200.0, 300.0, 150.0), (widthAfterFirstSet, player.WidthRequest, player.HeightRequest));
            await OnMain(() => provider.ResetContainerMeasurements("Player"));
            Assert.Equal((320.0, 240.0), (player.WidthRequest, player.HeightRequest));

            // Creating an Application replaces Application.Current, so the page holding "Player"
            // is no longer found.
            await OnMain(() => new Application());
            Assert.Equal(0, provider.GetContainerMeasurements("Player").Width);
        }

        [Fact]
        public async Task J15_ThemeFormsPages()
        {
            var builder = new ContainerBuilder();
            // The theme's size-based paddings below are checked for a 400 by 640 screen registered
            // in the shared container.
            builder.RegisterInstance<IScreenDimensionsManager>(new ScreenDimensionsManager(400, 640));
            AppContainer.Container = builder.Build();
            var theme = new AppTheme(new Dictionary<string, object> { ["PrimaryColor"] = Color.Teal });

            // PrimaryColor takes the override, while the other colors keep the theme's own values.
            Assert.Equal((Color.Teal, Color.White, Color.FromHex("#D54E4D")), (theme["PrimaryColor"], theme["WhiteColor"], theme["AgeRating18Color"]));
            Assert.Equal(new Thickness(40, 25, 40, 25), theme["PopupPadding"]);
            Assert.Equal(new Thickness(40, 140, 40, 140), theme["PopupDayListPadding"]);
            Assert.IsType<TileDataTemplateSelector>(theme["TileDataTemplateSelector"]);
            Assert.IsType<ImageParamsConverter>(theme["ImageParamsConverter"]);
            var position = (IValueConverter)theme["ProgressBarPositionConverter"];
            // 0.25 of the 200 passed as parameter gives 50.
            Assert.Equal(50.0, position.Convert(0.25, typeof(double), 200.0, CultureInfo.InvariantCulture));
            // A fraction of 1.5 gives 200, the parameter itself, not 300.
            Assert.Equal(200.0, position.Convert(1.5, typeof(double), 200.0, CultureInfo.InvariantCulture));
            // A Style keyed by a type's full name is the implicit style for ActivityIndicator.
            Assert.All(new[] { "FadeScaleAnimation", "FadeAnimation", "BoxViewAssetTap", typeof(ActivityIndicator).FullName }, key => Assert.IsType<Style>(theme[key]));
            // WhiteColor cannot be overridden: supplying it throws, while PrimaryColor above is
            // accepted.
            Assert.Throws<ArgumentException>(() => new AppTheme(new Dictionary<string, object> { ["WhiteColor"] = Color.Red }));

            var view = new BoxView { IsVisible = false };
            double opacityWhenShown = -1;
            await OnMain(() =>
            {
                view.Style = (Style)theme["FadeScaleAnimation"];
                view.IsVisible = true;
                opacityWhenShown = view.Opacity;
            });
            // Right after being shown the view is still fully transparent; the style then animates
            // opacity and scale up to 1.
            Assert.Equal(0, opacityWhenShown);
            await Until(() => view.Opacity == 1 && view.Scale == 1);
            await OnMain(() => view.IsVisible = false);
            // Hiding animates both back to 0.
            await Until(() => view.Opacity == 0 && view.Scale == 0);
        }

        [Fact]
        public async Task J16_ShowMetadataRow()
        {
            var style = new Style(typeof(CustomLabel)) { Setters = { new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold } } };
            MetadataRow row = null;
            // Created on the main thread, like any Forms view.
            await OnMain(() => row = new MetadataRow { Description = "Drama, 2019", DescriptionStyle = style, DescriptionTextColor = Color.Gold });

            // Description, DescriptionTextColor and DescriptionStyle come out as the label's Text,
            // TextColor and style-set bold font.
            Assert.Equal(("Drama, 2019", Color.Gold, FontAttributes.Bold), (row.Text, row.TextColor, row.FontAttributes));
            Assert.Same(style, row.Style);
            // Margin, line break mode and line spacing are the row's own defaults, since none were
            // set.
            Assert.Equal(new Thickness(16, 0, 16, 0), row.Margin);
            Assert.Equal((LineBreakMode.WordWrap, 1.2), (row.LineBreakMode, row.LineSpacing));
        }
    }
}
