namespace CSharpUtils.UnitsConvertingUtils
{
    public static class UnitsConvertor
    {
        private static readonly string[] SizeUnits = { "B", "KB", "MB", "GB", "TB" };

        // Human-readable size of a file: the largest unit (steps of 1024) that keeps the value at 1 or more, up to two decimals.
        public static string FormatBytes(long Bytes)
        {
            double Size = Bytes;
            int UnitIndex = 0;

            while (Size >= 1024 && UnitIndex < SizeUnits.Length - 1)
            {
                Size /= 1024;
                UnitIndex++;
            }

            return $"{Size:0.##} {SizeUnits[UnitIndex]}";
        }
    }
}
