using System.Windows.Media;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// A badge type's face (front or back) as the designer and the print preview draw it.
    /// </summary>
    public static partial class GlobalContext
    {
        public static bool GetBadgeOrientation(bool isBack, BadgeTypeInfo badgeType)
        {
            return badgeType != null && (isBack ? badgeType.BackOrientation : badgeType.FrontOrientation) == BadgeTypeOrientations.Portrait;
        }

        /// <summary>
        /// The card's width as drawn: its stored width, or its height when the face is portrait.
        /// </summary>
        public static double? GetBadgeWidth(bool isBack, BadgeTypeInfo badgeType)
        {
            if (badgeType == null)
                return null;
            return GetBadgeOrientation(isBack, badgeType) ? badgeType.Height : badgeType.Width;
        }

        public static double? GetBadgeHeight(bool isBack, BadgeTypeInfo badgeType)
        {
            if (badgeType == null)
                return null;
            return GetBadgeOrientation(isBack, badgeType) ? badgeType.Width : badgeType.Height;
        }

        public static Color GetBadgeBackgroundColor(bool isBack, BadgeTypeInfo badgeType)
        {
            return ToColor(isBack ? badgeType?.BackBackgroundColor : badgeType?.BackgroundColor, Colors.White);
        }

        public static Color GetBadgeBorderBrush(bool isBack, BadgeTypeInfo badgeType)
        {
            return ToColor(isBack ? badgeType?.BackBorderBrush : badgeType?.FrontBorderBrush, Colors.Black);
        }

        public static double GetBadgeBorderThickness(bool isBack, BadgeTypeInfo badgeType)
        {
            return badgeType == null ? 0 : isBack ? badgeType.BackBorderThickness : badgeType.FrontBorderThickness;
        }

        /// <summary>
        /// A stored colour ("#AARRGGBB" or a colour name); the default when none is stored.
        /// </summary>
        private static Color ToColor(string color, Color defaultColor)
        {
            return string.IsNullOrWhiteSpace(color) ? defaultColor : (Color)ColorConverter.ConvertFromString(color);
        }
    }
}
