using CSharpUtils.UnitsConvertingUtils;
using Xunit;

namespace Evdeza.Tests
{
    public class UnitsConvertorTests
    {
        // The file transfer, printer queue and script dialogs show sizes in the largest unit of 1024 that keeps the value at 1 or more.
        [Theory]
        [InlineData(1023L, 1023.0, "B")]
        [InlineData(1024L, 1.0, "KB")]
        [InlineData(1536L, 1.5, "KB")]
        [InlineData(1234567890L, 1.15, "GB")]
        [InlineData(2048L * 1024 * 1024 * 1024 * 1024, 2048.0, "TB")]
        public void SizesAreShownInTheLargestUnitWithUpToTwoDecimals(long Bytes, double Value, string Unit)
        {
            Assert.Equal(Value.ToString("0.##") + " " + Unit, UnitsConvertor.FormatBytes(Bytes));
        }
    }
}
