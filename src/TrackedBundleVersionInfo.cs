using System;

/// <summary>
/// One released client version. The operators compare through compareTo, which SceneLoader sets
/// to its numeric version comparison; until then the version strings are compared ordinally.
/// </summary>
public class TrackedBundleVersionInfo {
    public static Func<TrackedBundleVersionInfo, TrackedBundleVersionInfo, int> compareTo =
        (info1, info2) => string.CompareOrdinal(info1.version, info2.version);

    public string version;
    public int index;

    public TrackedBundleVersionInfo(string version) : this(version, -1) {
    }

    public TrackedBundleVersionInfo(string version, int index) {
        this.version = version;
        this.index = index;
    }

    public static bool operator <(TrackedBundleVersionInfo info1, TrackedBundleVersionInfo info2) {
        return compareTo(info1, info2) < 0;
    }

    public static bool operator >(TrackedBundleVersionInfo info1, TrackedBundleVersionInfo info2) {
        return compareTo(info1, info2) > 0;
    }
}
