// Stand-in for the CSVParser table reader used by NBCSVFormat (global namespace).
using System.Collections.Generic;
using System.Text;

public class CSVParser
{
    /// <summary>
    /// Reads comma-separated text: the header row names the columns after the first, each other row
    /// starts with its row name. Fills the grid [row][column] (short rows padded with empty cells), the
    /// row-name and column-name index maps, and returns the row names in file order. Quoted fields may
    /// hold commas, line breaks and doubled quotes; empty lines and lines starting with '#' are skipped.
    /// </summary>
    public static List<string> Parse(string p_text, ref List<List<string>> p_parameters, ref Dictionary<string, int> p_rowNameMap, ref Dictionary<string, int> p_columnNameMap)
    {
        List<string> rowNames = new List<string>();
        p_parameters = new List<List<string>>();
        p_rowNameMap = new Dictionary<string, int>();
        p_columnNameMap = new Dictionary<string, int>();

        List<List<string>> records = ReadRecords(p_text ?? string.Empty);
        if (records.Count == 0)
        {
            return rowNames;
        }

        List<string> header = records[0];
        for (int i = 1; i < header.Count; i++)
        {
            p_columnNameMap[header[i]] = i - 1;
        }
        int columnCount = header.Count - 1;

        for (int r = 1; r < records.Count; r++)
        {
            List<string> record = records[r];
            List<string> row = record.GetRange(1, record.Count - 1);
            while (row.Count < columnCount)
            {
                row.Add(string.Empty);
            }
            p_rowNameMap[record[0]] = rowNames.Count;
            rowNames.Add(record[0]);
            p_parameters.Add(row);
        }
        return rowNames;
    }

    private static List<List<string>> ReadRecords(string p_text)
    {
        List<List<string>> records = new List<List<string>>();
        List<string> record = new List<string>();
        StringBuilder field = new StringBuilder();
        bool quoted = false;
        bool lineHasText = false;
        int i = 0;

        while (i < p_text.Length)
        {
            char c = p_text[i++];
            if (quoted)
            {
                if (c != '"')
                {
                    field.Append(c);
                }
                else if (i < p_text.Length && p_text[i] == '"')
                {
                    field.Append('"');
                    i++;
                }
                else
                {
                    quoted = false;
                }
            }
            else if (c == '"')
            {
                quoted = true;
                lineHasText = true;
            }
            else if (c == ',')
            {
                record.Add(field.ToString());
                field.Length = 0;
                lineHasText = true;
            }
            else if (c == '\r' || c == '\n')
            {
                if (c == '\r' && i < p_text.Length && p_text[i] == '\n')
                {
                    i++;
                }
                EndRecord(records, ref record, field, lineHasText);
                lineHasText = false;
            }
            else
            {
                field.Append(c);
                lineHasText = true;
            }
        }
        EndRecord(records, ref record, field, lineHasText);
        return records;
    }

    private static void EndRecord(List<List<string>> p_records, ref List<string> p_record, StringBuilder p_field, bool p_lineHasText)
    {
        if (p_lineHasText)
        {
            p_record.Add(p_field.ToString());
            if (!p_record[0].StartsWith("#"))
            {
                p_records.Add(p_record);
            }
        }
        p_record = new List<string>();
        p_field.Length = 0;
    }
}
