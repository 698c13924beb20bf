using Salamandra.Engine.Domain;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Salamandra.Windows.Extensions
{
    public static class ControlExtensions
    {
        /// <summary>
        /// The control's font family, style, weight and size as names and a number.
        /// </summary>
        public static FontInfo GetControlFont(this Control control)
        {
            return new FontInfo
            {
                FontFamily = control.FontFamily.Source,
                FontStyle = new FontStyleConverter().ConvertToInvariantString(control.FontStyle) ?? "Normal",
                FontWeight = new FontWeightConverter().ConvertToInvariantString(control.FontWeight) ?? "Normal",
                FontSize = control.FontSize
            };
        }

        /// <summary>
        /// Applies a font made by GetControlFont (or the font picker); a size of zero or less
        /// keeps the control's size.
        /// </summary>
        public static void ApplyControlFont(this Control control, FontInfo fontInfo)
        {
            control.FontFamily = new FontFamily(fontInfo.FontFamily);
            control.FontStyle = (FontStyle?)new FontStyleConverter().ConvertFromInvariantString(fontInfo.FontStyle) ?? FontStyles.Normal;
            control.FontWeight = (FontWeight?)new FontWeightConverter().ConvertFromInvariantString(fontInfo.FontWeight) ?? FontWeights.Normal;

            if (fontInfo.FontSize > 0)
                control.FontSize = fontInfo.FontSize;
        }
    }
}
