/*
 * Splits delimited text, read from a file or given as a string, into one FieldSet per line. Every
 * line must have exactly the requested number of fields, or a FormatException is thrown and no
 * results are returned.
 */
using System;
using System.IO;

/**
 * READ SEPARATE VALUE FILE:
 * There are no comments in SVF files
 * Whitespace is significant
 */
public static class SeparateValueFileReader {
	
	public static FieldSet[] Read(string filepath, int fieldsCount, char delimiter = '|'){
		string[] lines = File.ReadAllLines(filepath);

		// An empty file gives an empty array.
		FieldSet[] results = new FieldSet[lines.Length];
		for (int i = 0; i < lines.Length; i++){
			// Split keeps empty fields, so "a||b" yields three fields. A blank line yields one
			// empty field and fails unless fieldsCount is 1.
			string[] fields = lines[i].Split(delimiter);
			
			if (fields.Length != fieldsCount) {
		      // Line numbers in the message are 1-based.
		      throw new FormatException(string.Format("invalid columns count at line: {0}, expect {1} but was {2}", 
		      	i + 1, fieldsCount, fields.Length)
			  );
			}
			results[i] = new FieldSet(fields);
		}

		return results;
	}

	public static FieldSet[] Split(string text, int fieldsCount, char delimiter = '|'){
		using (var stringReader = new StringReader(text))
		{
			string line;
			var results = new System.Collections.Generic.List<FieldSet>();

			while ((line = stringReader.ReadLine()) != null) {
				string[] fields = line.Split(delimiter);
				if (fields.Length != fieldsCount) {
			      // The message carries both the whole input text and the offending line.
			      throw new FormatException(string.Format(
			      	"invalid columns count expect {0} but was {1} \ntext:{2} \nline:{3}", 
			      	fieldsCount,
			      	fields.Length,
			      	text,
			      	line
				  ));
				}

				results.Add(new FieldSet(fields));
			}
		    return results.ToArray();
		}
	}
}
