/*
 * Holds the data every playable stage shares: id, display name, order within its chapter, stamina
 * price, chapter, exclude type, round count and fixed cost. Subclasses supply the config resource
 * and decide whether the stage is current for a player's progress. The protected parameterless
 * constructor and protected setters let subclasses or a deserializer fill the fields one by one.
 * The full constructor only stores its arguments and checks none of them.
 */
using System.Collections.Generic;

public abstract class BaseStage : IStage
{

    public abstract string ConfigResource {
        get;
    }

    protected int mId;
    protected string mName;
    protected int mStamina;
    protected int mSequence;
    /// <summary>
    /// Marked DoNotSerialize, unlike the other fields; ChapterName reads through this reference, so
    /// the chapter has to be set before that property is used.
    /// </summary>
    [DoNotSerialize]
    protected Chapter mChapter;
    protected ExcludeType mExcludeType;
    protected int mRounds;
    protected int mFixedCost;

    /// <summary>
    /// The enemy of each round, in order; only the story editor's stage lists fill it.
    /// </summary>
    public List<int> PhantomKeys { get; set; }

    public abstract bool IsCurrentStage(UserProgress userProgress);

    protected BaseStage() {

    }

    public BaseStage(int id, string name, int sequence, int stamina, Chapter chapter, ExcludeType excludeType, int rounds, int fixedCost) {
        this.mId = id;
        this.mName = name;
        this.mStamina = stamina;
        this.mChapter = chapter;
        this.mSequence = sequence;
        this.mExcludeType = excludeType;
        this.mRounds = rounds;
        this.mFixedCost = fixedCost;
    }

    public ExcludeType ExcludeType {
        get { return mExcludeType; }
        protected set { this.mExcludeType = value; }
    }

    public int FixedCost {
        get { return mFixedCost; }
        protected set { this.mFixedCost = value; }
    }

    /// <summary>
    /// A fixed cost applies only when the value is above zero, so 0 or any negative value means the
    /// stage has none.
    /// </summary>
    public bool IsFixedCost {
        get {
            return mFixedCost > 0;
        }
    }

    public int Rounds {
        get { return mRounds; }
        protected set { this.mRounds = value; }
    }

    public Chapter Chapter {
        get { return mChapter; }
        protected set { this.mChapter = value; }
    }

    public int Sequence {
        get { return mSequence; }
        protected set { this.mSequence = value; }
    }

    public int Id {
        get { return mId; }
    }

    public string Name {
        get { return mName; }
        protected set { this.mName = value; }
    }

    /// <summary>
    /// Reads straight through Chapter, so it throws NullReferenceException while no chapter is set.
    /// </summary>
    public string ChapterName {
        get { return this.Chapter.Name; }
    }

    public int Stamina {
        get { return mStamina; }
        protected set { this.mStamina = value; }
    }

    /// <summary>
    /// Plain stages report Normal; subclasses override this to report other kinds.
    /// </summary>
    public virtual StageType StageType {
        get { return StageType.Normal; }
    }

}
