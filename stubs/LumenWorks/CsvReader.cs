// Stands in for LumenWorks' Fast CSV Reader (LumenWorks.Framework.IO.Csv.CsvReader), through which CSVMapper reads
// every game table: the header names, then each record as string[]. The parsing is handed on to CsvHelper.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CsvHelper;

namespace LumenWorks.Framework.IO.Csv
{
	public class CsvReader : IEnumerable<string[]>
	{
		private CsvHelper.CsvReader reader;

		public CsvReader(TextReader textReader, bool hasHeaders)
		{
			reader = CsvHelper.CsvReader.Create(textReader, new CsvReaderOptions { Separator = ',', HasHeader = hasHeaders });
		}

		public string[] GetFieldHeaders()
		{
			return reader.Headers.ToArray();
		}

		public IEnumerator<string[]> GetEnumerator()
		{
			while (reader.Read())
			{
				string[] record = new string[Math.Max(reader.FieldCount, reader.Headers.Count())];
				for (int i = 0; i < record.Length; i++)
				{
					record[i] = reader.GetString(i);
				}
				yield return record;
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
