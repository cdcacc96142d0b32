/*
 * Tracks hit points in obscured integers and mirrors them into plain display copies after every
 * change. Constructors clamp hp to maxHp, TakeDamage clamps at 0, Cure clamps at maxHp, and
 * Deserialized rebuilds the copies after loading. The getters return the copies, while IsDeath
 * reads the obscured value.
 */
using Serialization;
using CodeStage.AntiCheat.ObscuredTypes;

[SerializeAll]
public class ConcreteHealth : IDeserialized, Health {
    [Specialist(typeof(ObscuredTypeSpecialist))]
    ObscuredInt maxHp;
    [Specialist(typeof(ObscuredTypeSpecialist))]
    ObscuredInt hp;

    /// <summary>
    /// Plain copies read by the getters, refreshed only by UpdateDisplay, so each change to hp or
    /// maxHp must call it.
    /// </summary>
    int displayMaxHp;
    int displayHp;

    protected ConcreteHealth() {
    }

    public ConcreteHealth(int hp) : this(hp,hp) {
    }

    public ConcreteHealth(int hp, int maxHp) {
        this.hp = hp;
        this.maxHp = maxHp;
        // Example: ConcreteHealth(150, 100) stores hp 100.
        if (hp > maxHp) {
            this.hp = maxHp;
        }
        UpdateDisplay();
    }

    public void Deserialized() {
        UpdateDisplay();
    }

    void UpdateDisplay() {
        displayHp = hp;
        displayMaxHp = maxHp;
    }
        

    public void FullHp() {
        hp = maxHp;
        UpdateDisplay();
    }

    public bool IsHpFull {
        get {
            return displayHp == displayMaxHp;
        }
    }

    public int Hp {
        get {
            return displayHp;
        }
    }

    public int MaxHp {
        get {
            return displayMaxHp;
        }
    }

    public float HpPercent {
        get {
            // Example: hp 25 of 100 gives 0.25.
            return (float)displayHp/(float)displayMaxHp;
        }
    }

    public bool IsDeath {
        get {
            return hp <= 0;
        }
    }

    public int TakeDamage(int damage) {
        hp -= damage;
        if (hp < 0) {
            hp = 0;
        }
        UpdateDisplay();

        // Returns the requested damage, not the hp removed: 30 damage on 10 hp returns 30.
        return damage;
    }

    public int Cure(int cure) {

        // At hp 0 or below, healing is refused and reports 0.
        if (IsDeath)
            return 0;
        
        hp += cure;
        if (hp > maxHp) {
            hp = maxHp;
        }
        UpdateDisplay();
        return cure;
    }
}
