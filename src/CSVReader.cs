/*
 * Parses CSV text in one pass. A state machine tracks whether it is inside quotes, gathers fields
 * into rows, and copies the rows into a grid as wide as the longest row.
 */
using System.Collections.Generic;
using System.Text;

/// <summary>Splits CSV text into a grid of [row, column]; quoted fields may hold commas and doubled quotes.</summary>
public static class CSVReader
{
    /// <summary>Blank lines are skipped; short rows leave their missing columns null.</summary>
    public static string[,] SplitCsvGrid(string csvText)
    {
        List<List<string>> rows = new List<List<string>>();
        List<string> row = new List<string>();
        StringBuilder field = new StringBuilder();
        bool quoted = false;
        bool rowHasContent = false;

        // The loop runs one step past the end and feeds a synthetic newline, so the last row is
        // flushed even without a trailing line break.
        for (int i = 0; i <= csvText.Length; i++)
        {
            char c = i < csvText.Length ? csvText[i] : '\n';
            if (quoted)
            {
                // Inside quotes a doubled quote becomes one literal quote, while commas and line
                // breaks stay as text. For example, a,"b,""c""" gives the fields a and b,"c".
                if (c == '"' && i + 1 < csvText.Length && csvText[i + 1] == '"')
                {
                    field.Append('"');
                    i++;
                }
                else if (c == '"')
                {
                    quoted = false;
                }
                else if (i < csvText.Length)
                {
                    field.Append(c);
                }
                continue;
            }

            if (c == '"')
            {
                quoted = true;
                rowHasContent = true;
            }
            else if (c == ',')
            {
                row.Add(field.ToString());
                field.Clear();
                rowHasContent = true;
            }
            else if (c == '\n')
            {
                // A line is kept only if it had a comma, a quote or non-blank text. A line of
                // spaces is dropped, but a lone comma gives two empty fields.
                if (rowHasContent || field.ToString().Trim().Length > 0)
                {
                    row.Add(field.ToString());
                    rows.Add(row);
                }
                row = new List<string>();
                field.Clear();
                rowHasContent = false;
            }
            else if (c != '\r')
            {
                field.Append(c);
            }
        }

        int columns = 0;
        foreach (List<string> r in rows)
        {
            if (r.Count > columns) columns = r.Count;
        }

        // Empty input gives a 0 by 0 grid.
        string[,] grid = new string[rows.Count, columns];
        for (int r = 0; r < rows.Count; r++)
        {
            for (int col = 0; col < rows[r].Count; col++)
            {
                grid[r, col] = rows[r][col];
            }
        }
        return grid;
    }
}
