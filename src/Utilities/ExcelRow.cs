using System.Globalization;

namespace Utilities
{
    /// <summary>
    /// One data row. Cells are read by header name; a cell past the end of a short line is blank.
    /// </summary>
    public class ExcelRow
    {
        private readonly string[] _cells;

        public ExcelRow(ExcelSheet sheet, string[] cells)
        {
            Sheet = sheet;
            _cells = cells;
        }

        public ExcelSheet Sheet { get; private set; }

        public string GetString(string column)
        {
            int index = Sheet.IndexOf(column);
            return index < _cells.Length ? _cells[index] : string.Empty;
        }

        /// <summary>
        /// Parses the cell as an invariant-culture integer; a blank or non-numeric cell throws.
        /// </summary>
        public int GetInt(string column)
        {
            return int.Parse(GetString(column).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parses the cell as an invariant-culture number ("0.5"); a blank or non-numeric cell throws.
        /// </summary>
        public float GetFloat(string column)
        {
            return float.Parse(GetString(column).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }
}
