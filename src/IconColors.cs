/*
 * Shared RGB colors for icons, defined in pairs: a base color and a "hot" variant for each of red,
 * green, yellow, blue and purple.
 */
namespace Zenlelio.DortaRa.SimpleX.Extensions
{
    /// <summary>
    /// The fields are static readonly, so each is created once when the class is first used and
    /// cannot be reassigned; the leading zero in 01 is a plain decimal 1, since C# has no octal
    /// literals.
    /// </summary>
    public static class IconColors
    {
        /// <summary>
        /// The icons red color
        /// </summary>
        public static readonly Color3 IconsRedColor = Color3.FromRgb(204, 71, 46);

        /// <summary>
        /// The icons red hot color
        /// </summary>
        public static readonly Color3 IconsRedHotColor = Color3.FromRgb(218, 37, 01);

        /// <summary>
        /// The icons green color
        /// </summary>
        public static readonly Color3 IconsGreenColor = Color3.FromRgb(75, 173, 133);

        /// <summary>
        /// The icons green hot color
        /// </summary>
        public static readonly Color3 IconsGreenHotColor = Color3.FromRgb(31, 170, 113);

        /// <summary>
        /// The icons yellow color
        /// </summary>
        public static readonly Color3 IconsYellowColor = Color3.FromRgb(234, 182, 101);

        /// <summary>
        /// The icons yellow hot color
        /// </summary>
        public static readonly Color3 IconsYellowHotColor = Color3.FromRgb(255, 186, 71);

        /// <summary>
        /// The icons blue color
        /// </summary>
        public static readonly Color3 IconsBlueColor = Color3.FromRgb(67, 122, 180);

        /// <summary>
        /// The icons blue hot color
        /// </summary>
        public static readonly Color3 IconsBlueHotColor = Color3.FromRgb(17, 99, 183);

        /// <summary>
        /// The icons purple color
        /// </summary>
        public static readonly Color3 IconsPurpleColor = Color3.FromRgb(141, 82, 171);

        /// <summary>
        /// The icons purple hot color
        /// </summary>
        public static readonly Color3 IconsPurpleHotColor = Color3.FromRgb(123, 40, 166);
    }
}
