// Stand-in for Ideafixxxer's CsvParser: the parsing is handed on to the CsvHelper package (RFC 4180 quoting,
// doubled quotes, commas and line breaks inside quoted fields).
using System.Collections.Generic;
using System.IO;
using CsvHelper;

namespace Ideafixxxer.CsvParser
{
    public class CsvParser
    {
        /// <summary>One array of fields per comma-separated record; empty lines give none. The reader stays open.</summary>
        public string[][] Parse(TextReader reader)
        {
            List<string[]> records = new List<string[]>();
            CsvReaderOptions options = CsvReaderOptions.Default with { Separator = ',', HasHeader = false };
            using (CsvReader csv = CsvReader.Create(reader, options, true))
            {
                while (csv.Read())
                {
                    string[] fields = new string[csv.FieldCount];
                    for (int i = 0; i < fields.Length; i++)
                    {
                        fields[i] = csv.GetString(i);
                    }
                    records.Add(fields);
                }
            }
            return records.ToArray();
        }
    }
}
