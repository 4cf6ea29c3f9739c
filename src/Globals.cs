namespace ExchangeAnalytics
{
    using Microsoft.Office.Interop.Excel;

    /// <summary>
    /// The opened workbook and its Input and Categories sheets, set by ThisWorkbook when it is created.
    /// </summary>
    internal static class Globals
    {
        internal static ThisWorkbook ThisWorkbook;
        internal static Worksheet Input;
        internal static Worksheet Categories;
    }
}
