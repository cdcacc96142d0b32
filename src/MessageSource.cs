/*
 * Looks up a message by id, with optional named parameters and an existence check.
 */
using System.Collections.Generic;

public interface MessageSource
{
	string GetMessage(string id, Dictionary<string, object> parameters = null);

	bool Exists(string id);
}
