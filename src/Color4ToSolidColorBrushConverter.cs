/*
 * Lets WPF bindings show a Color4 as a SolidColorBrush and write a brush back as a Color4;
 * SimpleXTools.Convert does the color conversion in both directions.
 */
namespace Zenlelio.DortaRa.SimpleX.Extensions
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Media;

    /// <summary>
    ///   Converts between Color4 values and SolidColorBrush objects.
    /// </summary>
    /// <seealso cref="System.Windows.Data.IValueConverter"/>
    public sealed class Color4ToSolidColorBrushConverter : IValueConverter
    {
        /// <summary>
        ///   Converts a Color4 value to a SolidColorBrush object.
        /// </summary>
        /// <param name="value"> The value produced by the binding source. </param>
        /// <param name="targetType"> The type of the binding target property. </param>
        /// <param name="parameter"> The converter parameter to use. </param>
        /// <param name="culture"> The culture to use in the converter. </param>
        /// <returns> A converted value.  If the method returns null, the valid null value is used. </returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The as-cast gives an empty nullable for null input or for any value that is not a
            // boxed Color4.
            Color4? color = value as Color4?;
            if(color.HasValue)
            {
                return new SolidColorBrush(SimpleXTools.Convert(color.Value));
            }
            // Input that cannot be converted yields a brush with the default color rather than
            // null, so the target always receives a brush.
            return new SolidColorBrush();
        }

        /// <summary>
        ///   Converts a SolidColorBrush value to a Color4 object.
        /// </summary>
        /// <param name="value"> The value that is produced by the binding target. </param>
        /// <param name="targetType"> The type to convert to. </param>
        /// <param name="parameter"> The converter parameter to use. </param>
        /// <param name="culture"> The culture to use in the converter. </param>
        /// <returns> A converted value.  If the method returns null, the valid null value is used. </returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            SolidColorBrush solidColor = value as SolidColorBrush;
            // A null value or any value that is not a brush maps to Color4.White.
            if(solidColor == null)
            {
                return Color4.White;
            }
            // Only the brush's Color is read; its Opacity and transforms play no part in the
            // result.
            return SimpleXTools.Convert(solidColor.Color);
        }
    }
}
