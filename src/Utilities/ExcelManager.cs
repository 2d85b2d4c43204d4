using System;
using System.IO;

namespace Utilities
{
    /// <summary>
    /// Reads the config workbook from its text form: a line "#SheetName" starts a sheet, the next
    /// line is its tab-separated header row, and every following line up to the next "#" line is a
    /// tab-separated data row. Blank lines are skipped.
    /// </summary>
    public static class ExcelManager
    {
        private const char SheetMark = '#';
        private const char CellSeparator = '\t';

        public static ExcelBook LoadExcel(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException("text");
            }

            var book = new ExcelBook();
            ExcelSheet sheet = null;
            bool headerRead = false;
            int lineNumber = 0;

            using (var reader = new StringReader(text))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    lineNumber++;
                    // A byte order mark left in front of the first line is not part of the text.
                    if (lineNumber == 1)
                    {
                        line = line.TrimStart('\uFEFF');
                    }
                    if (line.Trim().Length == 0)
                    {
                        continue;
                    }

                    if (line[0] == SheetMark)
                    {
                        sheet = new ExcelSheet(line.Substring(1).Trim());
                        // Add throws on a repeated sheet name.
                        book.Sheets.Add(sheet.Name, sheet);
                        headerRead = false;
                        continue;
                    }

                    if (sheet == null)
                    {
                        throw new FormatException(string.Format("Line {0}: a row before any #SheetName line.", lineNumber));
                    }

                    var cells = line.Split(CellSeparator);
                    if (!headerRead)
                    {
                        sheet.SetHeader(cells);
                        headerRead = true;
                    }
                    else
                    {
                        sheet.Rows.Add(new ExcelRow(sheet, cells));
                    }
                }
            }

            return book;
        }
    }
}
