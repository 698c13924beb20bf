/*
 * Backs a font picker. It offers the system font families sorted by their source name and a list
 * of sizes, and tracks the chosen family, typeface and size with change notifications. Choosing a
 * family replaces TypeFaces and picks a new typeface through FindTypeFace. SetFontInfo loads a
 * stored FontInfo into these choices, and GetFontInfo builds one from them, using defaults where
 * nothing is chosen.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Salamandra.Engine.Domain;

namespace Salamandra.ViewModel.Dialogs
{
    /// <summary>
    /// View model for the font picker: the installed font families, the typefaces of the selected
    /// family and a list of sizes.
    /// </summary>
    public class FontPickerViewModel : INotifyPropertyChanged
    {
        public List<FontFamily> InstalledFonts { get; }

        public List<double> FontSizes { get; }

        public List<FamilyTypeface> TypeFaces
        {
            get
            {
                return typeFaces;
            }
            set
            {
                typeFaces = value;
                // There is no equality check here, so every assignment raises a change, including
                // the refill from SelectedFont.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TypeFaces)));
            }
        }
        private List<FamilyTypeface> typeFaces;

        /// <summary>
        /// Choosing a family refills its typefaces and keeps the closest one to the previous choice.
        /// </summary>
        public FontFamily? SelectedFont
        {
            get
            {
                return selectedFont;
            }
            set
            {
                if (object.Equals(selectedFont, value))
                    return;

                selectedFont = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedFont)));

                // Read before TypeFaces is replaced, so the old style and weight guide the pick in
                // the new family. Bold Italic first looks for Bold Italic, then any Italic, then
                // the first typeface.
                var previous = SelectedTypeFace;
                TypeFaces = selectedFont != null ? selectedFont.FamilyTypefaces.ToList() : new List<FamilyTypeface>();
                // With no previous typeface, the search targets Normal style and weight.
                SelectedTypeFace = FindTypeFace(previous?.Style ?? FontStyles.Normal, previous?.Weight ?? FontWeights.Normal);
            }
        }
        private FontFamily? selectedFont;

        public FamilyTypeface? SelectedTypeFace
        {
            get
            {
                return selectedTypeFace;
            }
            set
            {
                if (object.Equals(selectedTypeFace, value))
                    return;

                selectedTypeFace = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedTypeFace)));
            }
        }
        private FamilyTypeface? selectedTypeFace;

        public double SelectedSize
        {
            get
            {
                return selectedSize;
            }
            set
            {
                if (selectedSize == value)
                    return;

                selectedSize = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedSize)));
            }
        }
        private double selectedSize;

        public event PropertyChangedEventHandler? PropertyChanged;

        public FontPickerViewModel()
        {
            InstalledFonts = Fonts.SystemFontFamilies.OrderBy(x => x.Source).ToList();
            FontSizes = new List<double> { 8, 9, 10, 11, 12, 13, 14, 16, 18, 20, 22, 24, 28, 32, 36 };
            // If no family is found, the SelectedFont setter below returns early on null, and this
            // empty list stays.
            typeFaces = new List<FamilyTypeface>();

            // Prefers the system message font family and otherwise takes the first installed
            // family. Setting it fills TypeFaces and selects a typeface.
            SelectedFont = InstalledFonts.FirstOrDefault(x => x.Source == SystemFonts.MessageFontFamily.Source) ?? InstalledFonts.FirstOrDefault();
            SelectedSize = 12;
        }

        public void SetFontInfo(FontInfo fontInfo)
        {
            var family = InstalledFonts.FirstOrDefault(x => x.Source == fontInfo.FontFamily);
            // A family name that is not installed keeps the current family and its typefaces.
            if (family != null)
                SelectedFont = family;

            // The stored names are parsed with the invariant converters, and a null result falls
            // back to Normal.
            var style = (FontStyle?)new FontStyleConverter().ConvertFromInvariantString(fontInfo.FontStyle) ?? FontStyles.Normal;
            var weight = (FontWeight?)new FontWeightConverter().ConvertFromInvariantString(fontInfo.FontWeight) ?? FontWeights.Normal;
            // The match is made among the current family's typefaces, so a style the family lacks
            // falls back as FindTypeFace does.
            SelectedTypeFace = FindTypeFace(style, weight);

            // A size of zero or less keeps the current size.
            if (fontInfo.FontSize > 0)
            {
                // A size not in the list, for example 15, is added and the list re-sorted, so it
                // sits between 14 and 16.
                if (!FontSizes.Contains(fontInfo.FontSize))
                {
                    FontSizes.Add(fontInfo.FontSize);
                    FontSizes.Sort();
                }
                SelectedSize = fontInfo.FontSize;
            }
        }

        public FontInfo GetFontInfo()
        {
            // Missing choices are written as the system message font family and Normal style and
            // weight.
            return new FontInfo
            {
                FontFamily = SelectedFont?.Source ?? SystemFonts.MessageFontFamily.Source,
                FontStyle = new FontStyleConverter().ConvertToInvariantString(SelectedTypeFace?.Style ?? FontStyles.Normal) ?? "Normal",
                FontWeight = new FontWeightConverter().ConvertToInvariantString(SelectedTypeFace?.Weight ?? FontWeights.Normal) ?? "Normal",
                FontSize = SelectedSize
            };
        }

        private FamilyTypeface? FindTypeFace(FontStyle style, FontWeight weight)
        {
            // Tries three searches in turn: the exact style and weight, then the style with any
            // weight, then the first typeface. It gives null only when the family has no
            // typefaces.
            return TypeFaces.FirstOrDefault(x => x.Style == style && x.Weight == weight)
                ?? TypeFaces.FirstOrDefault(x => x.Style == style)
                ?? TypeFaces.FirstOrDefault();
        }
    }
}
