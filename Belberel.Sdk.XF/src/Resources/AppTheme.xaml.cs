/*
 * Fills the dictionary with caller-supplied theme entries, a fixed set of colors and two popup
 * paddings sized from the current screen, then loads the XAML part with InitializeComponent. Every
 * key added in code exists before the XAML is parsed.
 */
using System.Collections.Generic;
using Autofac;
using Dordenor.Sdk.Abstractions.Services;
using Dordenor.Sdk.Portable.Infrastructure;
using Dordenor.Sdk.XF.Converters;
using Dordenor.Sdk.XF.Tiles;
using Dordenor.Sdk.XF.TriggerActions;
using Belberel.Sdk.XF.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Belberel.Sdk.XF.Resources
{
	public partial class AppTheme : ResourceDictionary
	{
		public AppTheme (IDictionary<string, object> theme)
		{
			// The scope is disposed right after InitStyles, so the resolved manager is not held
			// beyond construction.
			using (ILifetimeScope scope = AppContainer.Container.BeginLifetimeScope ()) {
				var screenDimensionsManager = scope.Resolve<IScreenDimensionsManager> ();
				InitColors (theme);
				InitStyles (screenDimensionsManager);
			}
			InitializeComponent ();
		}

		private void InitColors (IDictionary<string, object> theme)
		{
			// Theme entries go in first; a later Add with a key already present, such as a theme
			// entry named WhiteColor, makes ResourceDictionary throw.
			foreach (KeyValuePair<string, object> kvp in theme) {
				Add (kvp.Key, kvp.Value);
			}

			Add ("PlayColor", Color.FromRgba (255, 255, 255, 1));
			Add ("WhiteColor", Color.White);
			Add ("GrayColor", Color.FromRgba (255, 255, 255, 0.8));
			Add ("GradientGray", Color.FromRgba (0, 0, 0, 0.5));
			Add ("AgeRating0Color", Color.FromHex ("#6FB858"));
			Add ("AgeRating7Color", Color.FromHex ("#4C8FB9"));
			Add ("AgeRating12Color", Color.FromHex ("#D0D154"));
			Add ("AgeRating16Color", Color.FromHex ("#EA9C30"));
			Add ("AgeRating18Color", Color.FromHex ("#D54E4D"));

			Add ("ErrorBoxViewRedColor", Color.FromHex ("#FFCDD2"));
			Add ("ErrorIconRedColor", Color.FromHex ("#D50000"));
			Add ("ErrorTextRedColor", Color.FromHex ("#DD303F"));

			Add ("ErrorBoxViewBlueColor", Color.FromHex ("#B2EBF2"));
			Add ("ErrorTextBlueColor", Color.FromHex ("#006064"));
			Add ("ErrorIconBlueColor", Color.FromHex ("#006064"));

			Add ("IosSubheaderBg", Color.FromHex ("#F5F5F5"));
			Add ("ColorThemePhotoOverlayTextPrimary", Color.FromHex ("#FFF"));
			Add ("ColorThemePhotoOverlayTextSecondary", Color.FromHex ("#F5F5F5"));
		}

		private void InitStyles (IScreenDimensionsManager screenDimensionsManager)
		{
			// Centers a 320-wide popup: a 360-wide screen gives (360 - 320) / 2 = 20 per side, and
			// a screen narrower than 320 gives a negative value.
			double horizontalPadding = (screenDimensionsManager.ScreenWidthDIu - 320) / 2;
			// Centers a 360-tall area the same way, so a 640-high screen gives 140 at the top and
			// bottom.
			double verticalPadding = (screenDimensionsManager.ScreenHeightDIu - 360) / 2;
			Add ("PopupPadding", new Thickness {
				Left = horizontalPadding,
				Top = 25,
				Right = horizontalPadding,
				Bottom = 25
			});
			Add ("PopupDayListPadding", new Thickness {
				Left = horizontalPadding,
				Top = verticalPadding,
				Right = horizontalPadding,
				Bottom = verticalPadding
			});
		}
	}
}
