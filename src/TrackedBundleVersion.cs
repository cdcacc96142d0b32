/*
 * Holds the app's bundle identifier and a list of release version entries, each pairing a version
 * string with an integer. Each instance builds its own history list from the static version fields
 * in ascending version order and appends its current entry last.
 */
using System.Collections;

public class TrackedBundleVersion {
    /// <summary>
    /// A fixed string shared by all instances; nothing in this class reads it.
    /// </summary>
    public static readonly string bundleIdentifier = "com.ixrovel.symphonicpuzzle";

    /// <summary>
    /// A non-generic ArrayList, so entries come back as object and must be cast to
    /// TrackedBundleVersionInfo when read.
    /// </summary>
    public ArrayList history = new ArrayList();
    /// <summary>
    /// A separate instance from the static Version_1_0_25 field, created for each object, with 19
    /// as its second argument.
    /// </summary>
    public TrackedBundleVersionInfo current = new TrackedBundleVersionInfo("1.0.25", 19);

    public TrackedBundleVersion() {
        // The static fields declared below are already set here, because static initializers run
        // before any instance constructor. The array has 20 entries, so current lands at index 19.
        history.AddRange(new object[] {
            Version_1_0_3,
            Version_1_0_4,
            Version_1_0_9,
            Version_1_0_10,
            Version_1_0_11,
            Version_1_0_13,
            Version_1_0_14,
            Version_1_0_15,
            Version_1_0_16,
            Version_1_0_17,
            Version_1_0_16,
            Version_1_0_17,
            Version_1_0_18,
            Version_1_0_19,
            Version_1_0_20,
            Version_1_0_21,
            Version_1_0_22,
            Version_1_0_23,
            Version_1_0_24,
            current
        });
    }

    /// <summary>
    /// The second argument counts up by one per field, from 0 here to 17 for 1.0.25.
    /// </summary>
    public static readonly TrackedBundleVersionInfo Version_1_0_3 = new TrackedBundleVersionInfo("1.0.3", 0);

    public static readonly TrackedBundleVersionInfo Version_1_0_4 = new TrackedBundleVersionInfo("1.0.4", 1);

    public static readonly TrackedBundleVersionInfo Version_1_0_9 = new TrackedBundleVersionInfo("1.0.9", 2);

    public static readonly TrackedBundleVersionInfo Version_1_0_10 = new TrackedBundleVersionInfo("1.0.10", 3);

    public static readonly TrackedBundleVersionInfo Version_1_0_11 = new TrackedBundleVersionInfo("1.0.11", 4);

    public static readonly TrackedBundleVersionInfo Version_1_0_13 = new TrackedBundleVersionInfo("1.0.13", 5);

    public static readonly TrackedBundleVersionInfo Version_1_0_14 = new TrackedBundleVersionInfo("1.0.14", 6);

    public static readonly TrackedBundleVersionInfo Version_1_0_15 = new TrackedBundleVersionInfo("1.0.15", 7);

    public static readonly TrackedBundleVersionInfo Version_1_0_16 = new TrackedBundleVersionInfo("1.0.16", 8);

    public static readonly TrackedBundleVersionInfo Version_1_0_17 = new TrackedBundleVersionInfo("1.0.17", 9);

    public static readonly TrackedBundleVersionInfo Version_1_0_18 = new TrackedBundleVersionInfo("1.0.18", 10);

    public static readonly TrackedBundleVersionInfo Version_1_0_19 = new TrackedBundleVersionInfo("1.0.19", 11);

    public static readonly TrackedBundleVersionInfo Version_1_0_20 = new TrackedBundleVersionInfo("1.0.20", 12);

    public static readonly TrackedBundleVersionInfo Version_1_0_21 = new TrackedBundleVersionInfo("1.0.21", 13);

    public static readonly TrackedBundleVersionInfo Version_1_0_22 = new TrackedBundleVersionInfo("1.0.22", 14);

    public static readonly TrackedBundleVersionInfo Version_1_0_23 = new TrackedBundleVersionInfo("1.0.23", 15);

    public static readonly TrackedBundleVersionInfo Version_1_0_24 = new TrackedBundleVersionInfo("1.0.24", 16);

    /// <summary>
    /// Not placed in history; the constructor appends current in its place.
    /// </summary>
    public static readonly TrackedBundleVersionInfo Version_1_0_25 = new TrackedBundleVersionInfo("1.0.25", 17);

}
