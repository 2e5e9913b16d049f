/*
 * Tests SimpleXTools conversions: between System.Drawing and WPF sizes and points, between sizes
 * and ViewPort, and from WinForms keys to a single WPF ModifierKeys value. Each Convert call goes
 * through TestScene.CallOverload.
 */
using System.Windows.Forms;
using System.Windows.Input;
using Xunit;

namespace Zenlelio.DortaRa.SimpleX.Extensions.Tests
{
    public class SimpleXToolsTests
    {
        /// <summary>
        /// The overload is chosen at run time by the value's type, not bound at compile time.
        /// </summary>
        private static object Convert(object value) => TestScene.CallOverload(typeof(SimpleXTools), null, nameof(SimpleXTools.Convert), value);

        [Fact]
        public void SizesAndPointsConvertBetweenSystemDrawingAndSystemWindowsTruncatingFractions()
        {
            Assert.Equal(new System.Drawing.Size(3, 4), Convert(new System.Windows.Size(3.7, 4.2)));
            Assert.Equal(new System.Windows.Size(3, 4), Convert(new System.Drawing.Size(3, 4)));
            // Fractions are truncated toward zero: 1.9 becomes 1 and -2.5 becomes -2, not -3.
            Assert.Equal(new System.Drawing.Point(1, -2), Convert(new System.Windows.Point(1.9, -2.5)));
            Assert.Equal(new System.Windows.Point(1, -2), Convert(new System.Drawing.Point(1, -2)));
        }

        [Fact]
        public void SizesConvertToViewPortsAndBack()
        {
            Assert.Equal(new ViewPort(320, 200), new System.Drawing.Size(320, 200).ToViewPort());
            Assert.Equal(new System.Drawing.Size(7, 9), new ViewPort(7, 9).Size());
        }

        [Theory]
        [InlineData(Keys.Alt, ModifierKeys.Alt)]
        [InlineData(Keys.Control, ModifierKeys.Control)]
        [InlineData(Keys.ControlKey, ModifierKeys.Control)]
        [InlineData(Keys.Shift, ModifierKeys.Shift)]
        [InlineData(Keys.ShiftKey, ModifierKeys.Shift)]
        [InlineData(Keys.None, ModifierKeys.None)]
        [InlineData(Keys.A, ModifierKeys.None)]
        public void WinFormsKeysConvertToASingleModifierOrNone(Keys keys, ModifierKeys expected)
        {
            Assert.Equal(expected, Convert(keys));
        }
    }
}
