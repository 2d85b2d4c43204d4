using System.Collections.Generic;

namespace Utilities
{
    /// <summary>
    /// A parsed workbook: its sheets by name.
    /// </summary>
    public class ExcelBook
    {
        public ExcelBook()
        {
            Sheets = new Dictionary<string, ExcelSheet>();
        }

        public Dictionary<string, ExcelSheet> Sheets { get; private set; }
    }
}
