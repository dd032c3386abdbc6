using System.Globalization;

namespace Belberel.Sdk.Portable.Data
{
    public class BelberelSdkConfiguration
    {
        public bool AndroidBottomNavigationBarEnabled { get; set; }
    }
}

namespace Belberel.Sdk.Portable.Utils
{
    public static class LayoutFlowDirection
    {
        /// <summary>
        /// Follows the current UI culture, so nothing has to set it.
        /// </summary>
        public static bool IsRTL => CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft;
    }
}
