/*
 * Plain data for one patch: download URL, byte size, version, file commands and test flag.
 */
using System.Collections.Generic;

public class PatchSummary
{
    public string DownloadUrl { get; set; }

    public long PatchLength { get; set; }

    public string PatchVersion { get; set; }

    public HashSet<PatchCommand> Commands { get; set; }

    public bool IsTestPatch { get; set; }
}
