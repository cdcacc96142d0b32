using System.Globalization;

/// <summary>
/// One row of a separated-value file; columns are read by 0-based index.
/// </summary>
public class FieldSet {
	private readonly string[] fields;

	public FieldSet(string[] fields) {
		this.fields = fields;
	}

	public string GetString(int column) {
		return fields[column];
	}

	public int GetInt(int column) {
		return int.Parse(fields[column], CultureInfo.InvariantCulture);
	}

	public float GetFloat(int column) {
		return float.Parse(fields[column], CultureInfo.InvariantCulture);
	}
}
