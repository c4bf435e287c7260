/*
 * Works out the top margin that places a block of text inside a box of a given height, from a
 * multibinding of eight values: text, uppercase flag, box height, font family, font size, text
 * width, vertical alignment and wrapping. When a width is given, the text is measured in a
 * TextBlock; otherwise its height is taken from the font size. The result always sets only the top
 * of the Thickness, and alignments other than Center or Bottom get zero.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Lanmerel.Keep.Windows
{
    public class TextBlockPaddingMultiBindingConverter : IMultiValueConverter
    {
        /// <summary>
        /// Hosts the TextBlock in a Viewbox as wide as the block, measures it with no limits, then
        /// arranges it at that width with unbounded height and rounds the height up. The TextBlock
        /// becomes the Viewbox's child, so it must not already have a parent.
        /// </summary>
        public double CalculateTextHeight(TextBlock tb)
        {
            var viewBox = new Viewbox { Child = tb, Width = tb.Width };
            viewBox.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            viewBox.Arrange(new Rect(0, 0, tb.Width, double.MaxValue));
            return Math.Ceiling(viewBox.ActualHeight);
        }

        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Index 0 is the text and index 1 the uppercase flag; uppercasing matters because the
            // measured TextBlock uses this text.
            string GetTextBlockText(object[] collection)
            {
                if (collection[0] is string text)
                {
                    if (collection[1] is bool upperCase)
                    {
                        if (upperCase)
                        {
                            return text.ToUpper();
                        }

                        return text;
                    }

                    return text;
                }

                return string.Empty;
            }

            // Index 2 must be boxed as an int. A double height fails the pattern match and falls
            // back to 0, and the same holds for the font size and width below.
            int GetTextBlockHeight(object[] collection)
            {
                if (collection[2] is int height)
                {
                    return height;
                }

                return 0;
            }

            FontFamily GetTextBlockFontFamily(object[] collection)
            {
                if (collection[3] is FontFamily fontFamily)
                {
                    return fontFamily;
                }

                return new FontFamily("Arial");
            }

            int GetTextBlockFontSize(object[] collection)
            {
                if (collection[4] is int fontSize)
                {
                    return fontSize;
                }

                return 10;
            }

            int GetTextBlockWidth(object[] collection)
            {
                if (collection[5] is int fontWidth)
                {
                    return fontWidth;
                }

                return 0;
            }

            VerticalAlignment GetTextBlockVerticalAlignment(object[] collection)
            {
                if (collection[6] is VerticalAlignment verticalAlignment)
                {
                    return verticalAlignment;
                }

                return VerticalAlignment.Top;
            }

            TextWrapping GetTextBlockFontWrap(object[] collection)
            {
                if (collection[7] is TextWrapping textWrapping)
                {
                    return textWrapping;
                }

                return TextWrapping.NoWrap;
            }

            // A binding with any number of values other than eight yields null, so no margin is
            // applied.
            if (value == null || value.Length != 8)
            {
                return null;
            }

            var text = GetTextBlockText(value);
            var height = GetTextBlockHeight(value);
            var fontFamily = GetTextBlockFontFamily(value);
            var fontSize = GetTextBlockFontSize(value);
            var fontWidth = GetTextBlockWidth(value);
            var verticalAlignment = GetTextBlockVerticalAlignment(value);
            var textWrapping = GetTextBlockFontWrap(value);

            // Without a measured height, half the font size is subtracted so that centred text sits on the middle of the box.
            // For example, height 40 and size 10 gives 40/2 - 5 = 15.
            var halfFont = fontSize / 2.0;
            double verticalTopPadding, verticalBottomPadding;

            // A positive width selects real measurement. With height 40 and a measured text height
            // of 14, the top padding is (40-14)/2 = 13 and the bottom padding is 26.
            if (fontWidth > 0)
            {
                var textBlock = new TextBlock { Text = text, FontSize = fontSize, FontFamily = fontFamily, TextWrapping = textWrapping, Width = fontWidth };
                var textHeight = CalculateTextHeight(textBlock);
                verticalTopPadding = (height - textHeight) / 2;
                verticalBottomPadding = height - textHeight;
            }
            else
            {
                // With height 40 and size 10, the bottom padding is 40-10 = 30, which moves the
                // text to the lower edge.
                verticalTopPadding = height / 2.0 - halfFont;
                verticalBottomPadding = height - fontSize;
            }

            // Math.Abs turns a negative padding, from text taller than the box, into a positive
            // one. For example, height 10 with text height 20 gives -5, which becomes 5. Bottom
            // alignment is also expressed as top padding.
            return verticalAlignment switch
            {
                VerticalAlignment.Center => new Thickness(0, Math.Abs(verticalTopPadding), 0, 0),
                VerticalAlignment.Bottom => new Thickness(0, Math.Abs(verticalBottomPadding), 0, 0),
                _ => new Thickness(0, 0, 0, 0),
            };
        }

        /// <summary>
        /// Always returns null, so the converter works in one direction only.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null && targetTypes.Length > 0)
            {
            }
            return null;
        }
    }
}
