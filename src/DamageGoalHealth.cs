/*
 * Tracks hit points for a level goal that takes damage but never dies or heals: damage lowers hp
 * to no less than zero, and FullHp restores the maximum.
 */
using UnityEngine;
using System.Xml.Serialization;

/// <summary>
/// 关卡生命类型数据
/// </summary>
[SerializeAll]
public class DamageGoalHealth : Health
{
    private int hp;
    private int maxHp;

    protected DamageGoalHealth()
        : this(0)
    {
    }

    /// <summary>
    /// Starts at full health, with hp equal to maxHp.
    /// </summary>
    public DamageGoalHealth(int hp)
        : this(hp, hp)
    {
    }

    public DamageGoalHealth(int hp, int maxHp)
    {
        this.hp = hp;
        this.maxHp = maxHp;
    }

    //设置生命满值
    public void FullHp()
    {
        hp = maxHp;
    }

    //判断是否生命满值
    public bool IsHpFull { get { return hp == maxHp; } }

    public int Hp { get { return hp; } }

    public int MaxHp { get { return maxHp; } }

    public float HpPercent { get { return (float)hp / maxHp; } }

    public bool IsDeath { get { return false; } }

    public int TakeDamage(int damage)
    {
        hp -= damage;

        if (hp < 0)
        {
            hp = 0;
        }

        // Returns the requested amount even after clamping, so hp 3 taking 5 ends at 0 but returns
        // 5.
        return damage;
    }

    public int Cure(int cure)
    {
        return 0;
    }
}
