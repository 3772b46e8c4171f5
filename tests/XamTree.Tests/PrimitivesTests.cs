/*
 * Checks that the indentation converter turns an item's level and a string parameter into a left
 * margin.
 */
using System.Globalization;
using System.Windows;
using Infragistics.Controls.Menus.Primitives;
using Xunit;

namespace XamTreeTests
{
    public class PrimitivesTests
    {
        [Fact]
        public void IndentationIsTheLevelTimesTheParameter()
        {
            XamTreeLeftMarginIndentationValueConverter converter = new XamTreeLeftMarginIndentationValueConverter();

            // Level 3 times parameter 16 gives a left margin of 48.
            Assert.Equal(new Thickness(48, 0, 0, 0), converter.Convert(3, typeof(Thickness), "16", CultureInfo.InvariantCulture));
            // A level given as a string gives an empty Thickness instead of being parsed.
            Assert.Equal(new Thickness(), converter.Convert("3", typeof(Thickness), "16", CultureInfo.InvariantCulture));
        }
    }
}
