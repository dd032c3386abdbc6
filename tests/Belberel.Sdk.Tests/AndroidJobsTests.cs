/*
 * Runs the Android player SDK's jobs and checks their results: error parsing, stored credentials,
 * Cast options, player state layouts, pixel conversion, container transforms and the animation of
 * a layer's size. Several tests change device globals: the API level, UI culture, screen density,
 * application context and current activity. xUnit makes a new instance for each test and disposes
 * it afterwards, so the field below snapshots these globals before the test body runs and Dispose
 * writes them back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Android.Animation;
using Android.App;
using Android.Content.Res;
using Android.Gms.Cast.Framework;
using Android.Media;
using Android.OS;
using Android.Views;
using Belberel.Sdk.Abstractions.Data;
using Belberel.Sdk.Abstractions.Services;
using Belberel.Sdk.Lib.Droid.Extensions;
using Belberel.Sdk.Lib.Droid.Infrastructure;
using Belberel.Sdk.Lib.Droid.PlayerStatesConfigurations;
using Belberel.Sdk.Lib.Droid.Services.Implementations;
using Belberel.Sdk.Portable.Data;
using Com.Google.Android.Exoplayer2;
using Com.Google.Android.Exoplayer2.Drm;
using Com.Google.Android.Exoplayer2.Upstream;
using Dordenor.Sdk.Abstractions.Data;
using Dordenor.Sdk.Services;
using Plugin.CurrentActivity;
using Xamarin.Auth;
using Xunit;
using JavaException = Java.Lang.Exception;
using JavaObject = Java.Lang.Object;

// J6-J12 on the stand-in device; each test gives the device's settings back.
public class AndroidJobsTests : IDisposable
{
    readonly (BuildVersionCodes, CultureInfo, float, Android.Content.Context, Activity) device = (Build.VERSION.SdkInt, CultureInfo.CurrentUICulture,
        Resources.System.DisplayMetrics.Density, Application.Context, CrossCurrentActivity.Current.Activity);

    public void Dispose() => (Build.VERSION.SdkInt, CultureInfo.CurrentUICulture, Resources.System.DisplayMetrics.Density,
        Application.Context, CrossCurrentActivity.Current.Activity) = device;

    /// <summary>
    /// Puts the cause beneath the player's own exception, which is how most cases below reach the
    /// parser; the "exo" case passes null to give a player error with no cause.
    /// </summary>
    static JavaException Exo(Java.Lang.Throwable cause) => new ExoPlaybackException(cause);

    /// <summary>
    /// Each parser knows only the text for the one expected code, plus the HTTP 503 and
    /// no-connection texts. The last assertion of J6 expects 503 to read "Unavailable", 198
    /// "Offline" and any other code "Error (-code)", so 124 gives "Error (-124)".
    /// </summary>
    static DroidErrorParser Parser(int code) => new DroidErrorParser(new StringsService(new Dictionary<string, string>
    {
        ["sdk.exoError" + code] = "Error", ["sdk.http503"] = "Unavailable", ["sdk.noInternetConnection"] = "Offline"
    }));

    /// <summary>
    /// The data expects 199 for this subclass but 503 for the exact unknown-host class ("table"),
    /// so the parser is expected to tell the two apart.
    /// </summary>
    class HostLost : Java.Net.UnknownHostException { }

    /// <summary>
    /// Each row gives the kind of exception, the expected code, a value (an HTTP status, a codec or
    /// crypto error code, a DRM reason, or 1 for a "codec busy" message) and the API level, 28 by
    /// default. Paired rows pin API bounds: codec error 1100 gives 153 on API 23 but 155 on API 22,
    /// and crypto type 4 gives 160 on API 17 but 165 on API 16.
    /// </summary>
    [Theory]
    [InlineData("connect", 198)]
    [InlineData("table", 503)]
    [InlineData("exo", 124)]
    [InlineData("subclass", 199)]
    [InlineData("invalid", 156, 404)]
    [InlineData("state", 151, 1)]
    [InlineData("state", 152)]
    [InlineData("codec", 153, 1100, 23)]
    [InlineData("codec", 154, 1101, 23)]
    [InlineData("codec", 155, 7, 23)]
    [InlineData("codec", 155, 1100, 22)]
    [InlineData("crypto", 160, 4, 17)]
    [InlineData("crypto", 161, 2, 17)]
    [InlineData("crypto", 162, 1, 17)]
    [InlineData("crypto", 163, 3, 17)]
    [InlineData("crypto", 164, 5, 17)]
    [InlineData("crypto", 165, 9, 17)]
    [InlineData("crypto", 165, 4, 16)]
    [InlineData("drm", 166, 1, 18)]
    [InlineData("drm", 167, 2, 18)]
    [InlineData("drm", 168, 1, 17)]
    [InlineData("response", 410, 410)]
    public void J6_ParseAnError(string kind, int code, int value = 0, int api = 28)
    {
        Build.VERSION.SdkInt = (BuildVersionCodes)api;
        // The codec and drm cases throw their exception bare rather than under the player's
        // exception. The default arm ("response") throws a bare invalid-response-code exception
        // whose status, 410, is also the expected code.
        JavaException e = kind switch
        {
            "connect" => Exo(new HttpDataSourceException("Unable to connect to URL", null)),
            "table" => Exo(new Java.Net.UnknownHostException()),
            "exo" => Exo(null),
            "subclass" => Exo(new HostLost()),
            "invalid" => Exo(new HttpDataSourceInvalidResponseCodeException(value, null)),
            "state" => Exo(new Java.Lang.IllegalStateException(value == 1 ? "codec busy" : null)),
            "codec" => new MediaCodec.CodecException((MediaCodecErrorCode)value),
            "crypto" => Exo(new MediaCodec.CryptoException((MediaCodecCryptoErrorType)value)),
            "drm" => new UnsupportedDrmException(value),
            _ => new HttpDataSourceInvalidResponseCodeException(value, null),
        };

        var error = Parser(code).Parse(e);

        Assert.Equal(code, error.Code);
        Assert.Equal(code == 503 ? "Unavailable" : code == 198 ? "Offline" : $"Error (-{code})", error.Message);
    }

    [Fact]
    public void J6_ParseAnError_DrmRetriesStopAtThree_NonJavaIsZero()
    {
        var parser = Parser(164);
        var notOpened = Exo(new MediaCodec.CryptoException(MediaCodecCryptoErrorType.SessionNotOpened));

        // Select is lazy, so the four Parse calls run in order on one parser while Assert.Equal
        // enumerates it. The parser is expected to ask for reinitialization for the first three
        // session-not-opened errors and not for the fourth.
        Assert.Equal(new[] { true, true, true, false }, Enumerable.Range(0, 4).Select(_ => parser.Parse(notOpened).ShouldReinitializePlayback));
        Assert.Equal(0, parser.Parse(new InvalidOperationException()).Code);
    }

    [Fact]
    public void J7_KeepCredentials()
    {
        CrossCurrentActivity.Current.Activity = new Activity();
        var settings = new AppSettings { AppName = "Cydenia", Environment = "prod" };
        var first = new DroidCredentialsService(settings);
        // The AccountStore check below shows the credentials kept under the service
        // "Cydenia-prod", built from app name and environment, so only a matching app and
        // environment find them.
        first.SaveCredentials("ana", "secret", new Dictionary<string, string> { ["Token"] = "t1", ["Region"] = "eu" });
        first.UpdatePassword("newSecret");

        var second = new DroidCredentialsService(settings);
        bool Has(string app, string env) => new DroidCredentialsService(new AppSettings { AppName = app, Environment = env }).DoesCredentialsExist();
        Assert.Equal((true, false, false), (Has("Cydenia", "prod"), Has("Other", "prod"), Has("Cydenia", "test")));
        Assert.Equal(("ana", "newSecret", "t1"), (second.UserName, second.Password, second.GetCustomProperty("Token")));
        // The arguments name keys to leave out: with Password and Token excluded, only Region is
        // left.
        Assert.Equal(new Dictionary<string, string> { ["Region"] = "eu" }, second.ReadAllCustomProperties("Password", "Token"));
        Assert.Equal("ana", AccountStore.Create(new Activity()).FindAccountsForService("Cydenia-prod").Single().Username);

        second.DeleteCredentials();
        // Deleting through the second instance also removes the credentials for the first, as both
        // look up the same service.
        Assert.False(first.DoesCredentialsExist());
    }

    [Fact]
    public void J8_GiveCastOptions()
    {
        // The options come from the application context. This app's MainApplication gives the
        // receiver ID with saved-session resume and reconnection on, while a plain Application
        // gives none.
        Application.Context = new Cydenia.Mobile.Droid.MainApplication();
        var options = CastContext.GetSharedInstance(new Activity()).CastOptions;
        Assert.Equal(("CC1AD845", true, true), (options.ReceiverApplicationId, options.ResumeSavedSession, options.EnableReconnectionService));

        Application.Context = new Application();
        Assert.Null(CastContext.GetSharedInstance(new Activity()).CastOptions);
    }

    /// <summary>
    /// A 360 by 640 screen whose real size a test may set. Only the container layer has a box, 320
    /// by 400 at (20, 80); every other name gets null.
    /// </summary>
    class Screen : IPlayerMeasurementsProvider
    {
        public PlayerMeasurements Real;
        public PlayerMeasurements GetDeviceMeasurements() => new PlayerMeasurements { Width = 360, Height = 640 };
        public PlayerMeasurements GetRealDeviceMeasurements() => Real;
        public PlayerMeasurements GetContainerMeasurements(string name) =>
            name == PlayerLayerName.ContainerLayer ? new PlayerMeasurements { Left = 20, Top = 80, Width = 320, Height = 400 } : null;
        public PlayerMeasurements GetScaledContainerMeasurements(string name) => null;
        public void SetContainerMeasurements(string name, PlayerMeasurements measurements) { }
        public void ResetContainerMeasurements(string name) { }
    }

    static (double, double, double, double) Box(PlayerMeasurements m) => (m.Left, m.Top, m.Width, m.Height);

    static string Pairs<TKey, TValue>(IDictionary<TKey, TValue> d) => string.Join(" ", d.Select(p => $"{p.Key}:{p.Value}"));

    /// <summary>
    /// The expected boxes are consistent with a 160 by 90 player kept 10 units from the edges. In
    /// English its left is 360 − 160 − 10 = 190, and in Arabic it is 10. Without a bottom bar its
    /// top is 640 − 24 (status bar) − 90 − 10 = 516; with the bar it is 49 higher, at 467.
    /// </summary>
    [Theory]
    [InlineData("en", false, 190, 516)]
    [InlineData("ar", true, 10, 467)]
    public void J9_LayOutPlayerStates_Floating(string culture, bool bottomBar, double floatingLeft, double top)
    {
        CultureInfo.CurrentUICulture = new CultureInfo(culture);
        var config = new ConfigurationContainer<BelberelSdkConfiguration>(new BelberelSdkConfiguration { AndroidBottomNavigationBarEnabled = bottomBar });
        var (screen, statusBar) = (new Screen(), new StatusBarService(24));

        var floating = new PlayerFloatingStateConfiguration(config, screen, statusBar);
        var left = new PlayerFloatingHiddenLeftStateConfiguration(config, screen, statusBar);
        var right = new PlayerFloatingHiddenRightStateConfiguration(config, screen, statusBar);

        Assert.Equal((floatingLeft, top, 160, 90), Box(floating.DeviceIndependentMeasurements));
        // The hidden states keep the same top and sit just off screen: the left one one
        // player-width before 0, the right one at the screen's width, 360.
        Assert.Equal((-160, top, 160, 90), Box(left.DeviceIndependentMeasurements));
        Assert.Equal((360, top, 160, 90), Box(right.DeviceIndependentMeasurements));
        Assert.True(floating.Animate && left.Animate && right.Animate);
        // Pairs joins entries in enumeration order, so these strings also fix the order of each
        // dictionary's entries.
        Assert.Equal("Short:OnFloatingPlayerClick Slide:Window SlideLeft:FloatingHiddenLeft SlideRight:FloatingHiddenRight", Pairs(floating.NextStatesDictionary));
        Assert.Equal("FloatingHiddenLeft:DestroyPlayerScope FloatingHiddenRight:DestroyPlayerScope Window:OnFloatingPlayerClick", Pairs(floating.EventsDictionary));
        Assert.Equal(new[] { PlayerLayerName.StreamLayer, PlayerLayerName.FloatingControlsLayer }, floating.PlayerLayersConfigurationsDictionary.Keys);
    }

    [Theory]
    [InlineData("en", 411.4, 823, 0, 732, 412)]
    [InlineData("ar", 800, 420, 380, 420, 237)]
    public void J9_LayOutPlayerStates_Fullscreen(string culture, double width, double height, double left, double streamWidth, double streamHeight)
    {
        CultureInfo.CurrentUICulture = new CultureInfo(culture);

        var fullscreen = new PlayerFullscreenPhoneStateConfiguration(new Screen { Real = new PlayerMeasurements { Width = width, Height = height } });

        Assert.False(fullscreen.Animate);
        // The box's width is the real height and its height the real width, each rounded up, so
        // 411.4 by 823 gives 823 by 412; in Arabic the box starts at 800 − 420 = 380. The stream
        // sizes are consistent with 16:9 rounded up: 411.4 × 16 / 9 ≈ 731.4 gives 732, and 420 × 9
        // / 16 = 236.25 gives 237.
        Assert.Equal((left, 0, Math.Ceiling(height), Math.Ceiling(width)), Box(fullscreen.DeviceIndependentMeasurements));
        Assert.Equal((0, 0, streamWidth, streamHeight), Box(fullscreen.PlayerLayersConfigurationsDictionary[PlayerLayerName.StreamLayer].DeviceIndependentMeasurements));
    }

    [Fact]
    public void J10_ConvertToPixels()
    {
        Resources.System.DisplayMetrics.Density = 2.625f;

        var pixels = new PlayerMeasurementsCalculator().GetNativeMeasurements(new PlayerMeasurements { Left = 10, Top = 4, Width = 100.5, Height = 50 });
        // At density 2.625, positions are scaled exactly (10 to 26.25, 4 to 10.5), while sizes end
        // up as whole pixels below the exact products: 263.8125 is expected as 263 and 131.25 as
        // 131.
        Assert.Equal((26.25, 10.5, 263, 131), Box(pixels));
    }

    class Container : DroidPlayerContainer
    {
        public Container() => frameLayout = new Android.Widget.FrameLayout(new Activity());
        public View Layout => frameLayout;
        public override void ShowPlayer() { }
        public override void DestroyPlayer() { }
    }

    static (float, float, float, float, float) Transform(View v) => (v.TranslationX, v.TranslationY, v.ScaleX, v.ScaleY, v.Rotation);

    [Fact]
    public async Task J11_TransformThePlayerContainer()
    {
        var container = new Container();
        var rotated = new PlayerTransform { TranslationX = 10, TranslationY = 20, ScaleX = 0.5, ScaleY = 0.25, Rotation = 90 };
        container.SetTransform(rotated);
        Assert.Equal((10f, 20f, 0.5f, 0.25f, 90f), Transform(container.Layout));
        Assert.Same(rotated, container.GetTransform());

        var enlarged = new PlayerTransform { TranslationX = -30, ScaleX = 2, ScaleY = 2 };
        var clock = System.Diagnostics.Stopwatch.StartNew();
        // The duration is in seconds, so 0.2 means at least 200 ms. TranslationY and Rotation,
        // which the target leaves at zero, are animated back to 0 from 20 and 90.
        await container.AnimateTransformAsync(enlarged, 0.2);
        Assert.True(clock.ElapsedMilliseconds >= 200);
        Assert.Equal((-30f, 0f, 2f, 2f, 0f), Transform(container.Layout));
        Assert.Same(enlarged, container.GetTransform());
    }

    class Layer : IDroidPlayerViewLayer
    {
        public List<PlayerMeasurements> Sizes { get; } = new List<PlayerMeasurements>();
        public View LayerView { get; set; }
        public bool Relayout { get; set; }
        public void SetMeasurements(PlayerMeasurements native, PlayerMeasurements dip) => Sizes.Add(native);
    }

    class Lerp : JavaObject, ITypeEvaluator
    {
        public JavaObject Evaluate(float f, JavaObject a, JavaObject b) => (double)a + f * ((double)b - (double)a);
    }

    [Fact]
    public async Task J12_AnimateALayersSize()
    {
        var layer = new Layer();
        var animator = ValueAnimator.OfObject(new Lerp(), 0.0, 1.0).SetDuration(100);
        // As the animator runs from 0 to 1 over 100 ms, the listener is expected to report sizes
        // between 100 by 50 and 300 by 150 to the layer.
        animator.AddUpdateListener(new AnimatorUpdateListener(new PlayerMeasurements { Width = 100, Height = 50 }, new PlayerMeasurements { Width = 300, Height = 150 }, layer));

        await animator.StartAsync();

        Assert.Contains(layer.Sizes, m => m.Width > 100 && m.Width < 300);
        // Every reported size keeps the 2:1 ratio of the start and end sizes, and the last one is
        // exactly the end size at (0, 0).
        Assert.All(layer.Sizes, m => Assert.Equal(m.Width / 2, m.Height));
        Assert.Equal((0, 0, 300, 150), Box(layer.Sizes.Last()));
    }
}
