/*
 * Describes a chapter of stages with an id, a display name, an ordering sequence and an optional
 * side story. Equality compares ids only, and sorting follows Sequence in ascending order. Callers
 * set IsNew for display.
 */
using System;

public class Chapter : IComparable<Chapter>
{
    private int mId;
    private string mName;
    private int mSequence;
    private SideStory mSideStory;

    protected Chapter() {

    }

    public Chapter(int id, string name, int sequence, SideStory sideStory = null) {
        this.mId = id;
        this.mName = name;
        this.mSequence = sequence;
        this.mSideStory = sideStory;
    }

    public bool IsNew { get; set; }

    public int Id {
        get { return mId; }
    }

    public int Sequence {
        get { return mSequence; }
    }

    public string Name {
        get { return mName; }
    }

    public SideStory SideStory {
        get { return mSideStory; }
    }

    public override int GetHashCode() {
        return Hash.HashObject(Hash.HashValue(17, this.Id), this.Name);
    }

    public override bool Equals(object obj) {
        if (obj == this) {
            return true;
        }
        if (obj != null && obj is Chapter) {
            Chapter chapter = (Chapter)obj;
            return this.mId == chapter.Id;
        }
        return false;
    }

    /// <summary>
    /// The sign of the subtraction gives the order, e.g. sequences 2 and 5 give -3, so this chapter
    /// sorts first.
    /// </summary>
    public int CompareTo(Chapter other) {
        return this.Sequence - other.Sequence;
    }
}
