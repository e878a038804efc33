using System.Collections.Generic;

namespace Common
{
    // A content file holds named tables. Each table starts with a line "[Name]", then a line of
    // column names, then one tab-separated line per row. Parse returns table name -> rows, each
    // row a List<object> of cell strings padded to the number of columns; header lines are left out.
    public static class TSV
    {
        public static Dictionary<string, object> Parse(string text)
        {
            Dictionary<string, object> tables = new Dictionary<string, object>();
            List<object> rows = null;
            int columns = 0;

            foreach (string raw in text.Split('\n'))
            {
                string line = raw.TrimEnd('\r');
                if (line.Trim().Length == 0)
                    continue;

                if (line.Length > 1 && line[0] == '[' && line[line.Length - 1] == ']' && line.IndexOf('\t') < 0)
                {
                    rows = new List<object>();
                    tables[line.Substring(1, line.Length - 2)] = rows;
                    columns = -1;
                    continue;
                }

                if (rows == null)
                    continue;

                string[] cells = line.Split('\t');
                if (columns < 0)
                {
                    columns = cells.Length;
                    continue;
                }

                List<object> row = new List<object>(cells);
                while (row.Count < columns)
                {
                    row.Add(string.Empty);
                }
                rows.Add(row);
            }

            return tables;
        }
    }
}
