/*
 * Per-kind baton data that Baton reads: stars, weight, per-level stat growth, name and upgrade
 * table, with obscured numeric fields.
 */
using CodeStage.AntiCheat.ObscuredTypes;

public class BatonDetails
{
    public int id;
    public string uid;
    public string name;
    public ObscuredInt stars;
    public ObscuredInt weight;
    public ObscuredInt increaseAtk;
    public ObscuredInt increaseRec;
    public ObscuredInt increaseHp;
    public ObscuredFloat increaseCritical;
    public BatonUpgradeLevel batonUpgradeLevel;
}
