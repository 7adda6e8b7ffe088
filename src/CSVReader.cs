/*
 * Turns CSV text into a list of rows, each a dictionary from trimmed column name to trimmed string
 * value; MData.LoadData reads the client data tables through it.
 */
using System;
using System.Collections.Generic;

public static class CSVReader
{
    // The first line names the columns; each other non-empty line is one row, keyed by column.
    public static List<Dictionary<string, object>> ReadCSV(string text)
    {
        var list = new List<Dictionary<string, object>>();
        // "\r\n" comes before "\n" so Windows line ends are split whole and no stray "\r" stays on
        // a line.
        string[] lines = text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
        string[] header = lines[0].Split(',');
        for (int i = 1; i < lines.Length; i++)
        {
            if (string.IsNullOrWhiteSpace(lines[i])) continue;
            string[] values = lines[i].Split(',');
            var row = new Dictionary<string, object>();
            // A short row has no entry for its missing columns, and values past the last header
            // are dropped.
            for (int j = 0; j < header.Length && j < values.Length; j++)
            {
                row[header[j].Trim()] = values[j].Trim();
            }
            list.Add(row);
        }
        return list;
    }
}
