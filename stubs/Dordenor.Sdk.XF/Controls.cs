// Stand-in for the outside Dordenor SDK's Xamarin.Forms controls, converters, tile selector and
// trigger actions that the player SDK's XAML names. No registry serves this SDK.
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Dordenor.Sdk.XF.Controls
{
    public class CustomLabel : Label
    {
        /// <summary>
        /// Space between lines: a multiplier of the line height on Android, points on iOS.
        /// </summary>
        public static readonly BindableProperty LineSpacingProperty =
            BindableProperty.Create(nameof(LineSpacing), typeof(double), typeof(CustomLabel), 1.0);

        public double LineSpacing
        {
            get => (double)GetValue(LineSpacingProperty);
            set => SetValue(LineSpacingProperty, value);
        }
    }
}

namespace Dordenor.Sdk.XF.Converters
{
    /// <summary>
    /// Adds the image parameters given as the converter parameter (such as "w=320&amp;h=180") to an
    /// image URL's query; ConvertBack takes them off again.
    /// </summary>
    public class ImageParamsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string url) || string.IsNullOrEmpty(url) || parameter == null)
            {
                return value;
            }

            return url + (url.Contains("?") ? "&" : "?") + parameter;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string suffix = parameter?.ToString();
            if (value is string url && !string.IsNullOrEmpty(suffix) && (url.EndsWith("?" + suffix) || url.EndsWith("&" + suffix)))
            {
                return url.Substring(0, url.Length - suffix.Length - 1);
            }

            return value;
        }
    }
}

namespace Dordenor.Sdk.XF.Tiles
{
    /// <summary>
    /// Gives every item the plain tile: a label showing the item.
    /// </summary>
    public class TileDataTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate tileTemplate = new DataTemplate(() =>
        {
            var tile = new Label();
            tile.SetBinding(Label.TextProperty, ".");
            return tile;
        });

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container) => tileTemplate;
    }
}

namespace Dordenor.Sdk.XF.TriggerActions
{
    /// <summary>
    /// Fades the view from StartsFrom to the other end of 0..1 and, unless IsScaleEnabled is
    /// false, scales it the same way.
    /// </summary>
    public class FadeScaleTriggerAction : TriggerAction<VisualElement>
    {
        private const uint Length = 250;

        public double StartsFrom { get; set; }

        public bool IsScaleEnabled { get; set; } = true;

        protected override void Invoke(VisualElement sender)
        {
            double end = StartsFrom < 0.5 ? 1 : 0;
            sender.Opacity = StartsFrom;
            sender.FadeTo(end, Length);
            if (IsScaleEnabled)
            {
                sender.Scale = StartsFrom;
                sender.ScaleTo(end, Length);
            }
        }
    }
}
