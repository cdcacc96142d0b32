/// <summary>
/// Presents a CopyCat as a DurationSkill. Each member forwards to the wrapped CopyCat, and Duration
/// reads and writes its duration field, which the constructor sets to the given value.
/// CopyCatState.SkillWrapper returns this adapter when the copied skill is a duration skill, so the
/// CopyCat action then runs with that duration.
/// </summary>
internal class CopyCatDurationSkillAdapter : CharacterSkill, DurationSkill {
    private CopyCat copyCat;

    public CopyCatDurationSkillAdapter(CopyCat copyCat, float duration) {
        this.copyCat = copyCat;
        this.copyCat.duration = duration;
    }

    public float Duration {
        get {
            return copyCat.duration;
        }
        set {
            copyCat.duration = value;
        }
    }

    public SkillCharacterAction GetAction() {
        return copyCat.GetAction();
    }

    public int Id {
        get {
            return copyCat.Id;
        }
    }

    public string Name {
        get {
            return copyCat.Name;
        }
    }

    public string Description {
        get {
            return copyCat.Description;
        }
    }

    public Character Character {
        get {
            return copyCat.Character;
        }
        set {
            copyCat.Character = value;
        }
    }
}
