using System.Collections.Generic;

namespace Utilities
{
    /// <summary>
    /// One sheet: the header row (column names) and the data rows below it.
    /// </summary>
    public class ExcelSheet
    {
        private readonly Dictionary<string, int> _columns = new Dictionary<string, int>();

        public ExcelSheet(string name)
        {
            Name = name;
            Header = new List<string>();
            Rows = new List<ExcelRow>();
        }

        public string Name { get; private set; }

        public List<string> Header { get; private set; }

        public List<ExcelRow> Rows { get; private set; }

        internal void SetHeader(string[] cells)
        {
            Header.Clear();
            _columns.Clear();
            for (int i = 0; i < cells.Length; i++)
            {
                var column = cells[i].Trim();
                Header.Add(column);
                // A blank header cell names no column; a repeated name keeps its first column.
                if (column.Length > 0 && !_columns.ContainsKey(column))
                {
                    _columns.Add(column, i);
                }
            }
        }

        /// <summary>
        /// The index of a header column; throws for a name the header does not have.
        /// </summary>
        public int IndexOf(string column)
        {
            int index;
            if (!_columns.TryGetValue(column, out index))
            {
                throw new KeyNotFoundException(string.Format("Sheet {0} has no column {1}.", Name, column));
            }
            return index;
        }
    }
}
