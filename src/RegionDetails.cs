/*
 * Plain holder pairing a Region value with its display name.
 */
using UnityEngine;

public class RegionDetails {
    public Region region;
    public string name;
}
