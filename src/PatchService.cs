using System;

/// <summary>
/// [WIKI] Server service for getting info to patch
/// </summary>
public interface PatchService
{
	void GetPatchSummary(string clientPatchVersion, Action<string, PatchSummary> callback);
	
	void GetLastestPatchVersion(Action<string, string> callback);
	
	/// <summary>
	/// The callback gets a string, a ServerStatus and two more strings.
	/// </summary>
	void GetServerStatus(string clientPatchVersion, Action<string, ServerStatus, string, string> callback);
}
