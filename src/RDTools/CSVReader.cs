using System.Collections.Generic;
using System.Text;
using UnityEngine;

// Reads a comma-separated text asset into grid[column, row] (with a spare last row); quoted fields may hold commas, quotes ("") and line breaks.
public class CSVReader
{
	public string[,] grid;

	public CSVReader(TextAsset asset)
	{
		var rows = new List<List<string>>();
		var row = new List<string>();
		var field = new StringBuilder();
		string text = asset.text;
		bool quoted = false;
		for (int i = 0; i < text.Length; i++)
		{
			char c = text[i];
			if (quoted)
			{
				if (c != '"') field.Append(c);
				else if (i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
				else quoted = false;
			}
			else if (c == '"') quoted = true;
			else if (c == ',') { row.Add(field.ToString()); field.Clear(); }
			else if (c == '\n' || c == '\r')
			{
				if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
				row.Add(field.ToString()); field.Clear();
				rows.Add(row); row = new List<string>();
			}
			else field.Append(c);
		}
		row.Add(field.ToString());
		rows.Add(row);
		int columns = 0;
		foreach (List<string> r in rows) columns = Mathf.Max(columns, r.Count);
		grid = new string[columns, rows.Count + 1]; // one spare row past the data, as readers' bounds expect
		for (int y = 0; y < rows.Count; y++)
			for (int x = 0; x < rows[y].Count; x++)
				grid[x, y] = rows[y][x];
	}
}
