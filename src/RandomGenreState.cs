/*
 * Cycles one enemy's genre through four fixed genres and shows a colored aura, plus an explosion
 * effect each time the enemy is hit. HandleEvent is the single entry point. GameStart records the
 * enemy's original genre and applies the first step, and unsilenced Enemy_Attacked events apply
 * later steps. The silence events pause the cycle and restore the original genre, and Enemy_Death
 * unhooks everything. genreIndex is the counter that both lookup tables read. When isSpecial is
 * set, CheckIfEnemyDeath is hooked into the enemy's damage filters, so a lethal hit without a
 * winning genre is capped and followed by a full heal.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[SerializeAll]
public partial class RandomGenreState : IDeserialized, IEventListener
{
    /// <summary>
    /// Handlers compare this with the current enemy's Id and, apart from setting the silence flag,
    /// do nothing for other enemies.
    /// </summary>
    private int enemyId;
    /// <summary>
    /// When true, CheckIfEnemyDeath is attached to and detached from SpecialDamageFilters along
    /// with the genre cycle.
    /// </summary>
    private bool isSpecial;
    /// <summary>
    /// When true, both silence events are ignored and the cycle keeps running.
    /// </summary>
    private bool immuneToSilent;

    private string effectName;
    private string effectNameExplode;
    private string skillLogo;

    /// <summary>
    /// Set by the silence events whatever enemy is current, and checked before every genre change;
    /// defaults to false.
    /// </summary>
    private bool isSkillSilence;

    /// <summary>
    /// Position in the four-step cycle; both lookups reduce it modulo 4, so 5 gives Jazz.
    /// </summary>
    private int genreIndex;
    /// <summary>
    /// Lets defaultGenre be captured only on the first GameStart, before the first cycle step
    /// overwrites the enemy's genre.
    /// </summary>
    private bool isFirstTime;

    /// <summary>
    /// The enemy's genre before any cycling; written back when silence begins.
    /// </summary>
    private Genre defaultGenre;

    /// <summary>
    /// Kept out of saved state and recreated by the GameStart or appear handlers while null.
    /// </summary>
    [DoNotSerialize]
    private GameObject auraEffect;

    protected RandomGenreState()
    {
    }

    /// <summary>
    /// Starts the cycle at index 0 (Rock) and marks the first GameStart as pending.
    /// </summary>
    public RandomGenreState(int enemyId, bool isSpecial, bool immuneToSilent, string effectName, string effectNameExplode, string skillLogo)
    {
        this.enemyId = enemyId;
        this.isSpecial = isSpecial;
        this.immuneToSilent = immuneToSilent;
        this.effectName = effectName;
        this.effectNameExplode = effectNameExplode;
        this.skillLogo = skillLogo;

        genreIndex = 0;
        isFirstTime = true;
    }

    /// <summary>
    /// Fetches an instance of the named prefab from ResourcesObjectPool and tints the root's
    /// particle system and each direct child's. Iterating a Transform visits only immediate
    /// children, so deeper descendants keep their color, and every direct child must carry a
    /// ParticleSystem.
    /// </summary>
    public static GameObject CreateAuraEffect(string effectName, Color color)
    {
        GameObject effect = ResourcesObjectPool.GetObjectOnPath(Keys.GetPhantomKeyEffectPrefabPath(effectName));

        Transform effectTransform = effect.transform;
        effect.particleSystem.startColor = color;
        foreach (Transform child in effectTransform)
        {
            child.particleSystem.startColor = color;
        }

        return effect;
    }

    /// <summary>
    /// Tints the same way as CreateAuraEffect; HandleEvent fires it once per hit and keeps no
    /// reference to it.
    /// </summary>
    public static GameObject CreateExplodeEffect(string effectName, Color color)
    {
        GameObject effect = ResourcesObjectPool.GetObjectOnPath(Keys.GetPhantomKeyEffectPrefabPath(effectName));

        Transform effectTransform = effect.transform;
        effect.particleSystem.startColor = color;
        foreach (Transform child in effectTransform)
        {
            child.particleSystem.startColor = color;
        }

        return effect;
    }

    /// <summary>
    /// Recolors an existing aura in place, using the same root-plus-direct-children rule, instead
    /// of fetching a new instance.
    /// </summary>
    private void ChangeParticleColor(GameObject effect, Color color)
    {
        Transform effectTransform = effect.transform;
        effect.particleSystem.startColor = color;
        foreach (Transform child in effectTransform)
        {
            child.particleSystem.startColor = color;
        }
    }

    public void Deserialized()
    {
        // Steps back one because the next GameStart applies GetCurentGenre(genreIndex) before
        // incrementing. A state saved at 3 (genre slot 2, Classic, in use) reloads as 2, so
        // GameStart reapplies Classic and returns the index to 3. A state saved at 0 becomes -1,
        // which maps to Genre.None.
        genreIndex--;

        RandomGenre.SKILLLOGO = skillLogo;
        
        // Re-subscribes to every event HandleEvent reacts to.
        EventManager.instance.AddListener(this, Events.Enemy_Death);
        EventManager.instance.AddListener(this, Events.GameStart);
        EventManager.instance.AddListener(this, Events.SilencePassiveSkillActive);
        EventManager.instance.AddListener(this, Events.SilencePassiveSkillInActive);
        EventManager.instance.AddListener(this, Events.Enemy_Attacked);
        EventManager.instance.AddListener(this, Events.Enemy_Appear_Animation_Finished);
    }

    public bool HandleEvent(IEvent evt)
    {
        // Event names are parsed back into the Events enum; a name with no matching member makes
        // Enum.Parse throw.
        Events eventType = (Events)Enum.Parse(typeof(Events), evt.GetName());
        EnemyData enemyData = DataInitializer.Instance.GameContext.EnemyData;

        switch (eventType)
        {
            case Events.GameStart:
                if (enemyId == enemyData.Enemy.Id)
                {
                    if (isFirstTime)
                    {
                        isFirstTime = false;
                        // Captured before the cycle step below replaces the genre.
                        defaultGenre = enemyData.Enemy.Genre;
                    }

                    if (isSpecial)
                    {
                        // Hooked only once this enemy is the active one; silence and death remove
                        // it again.
                        enemyData.SpecialDamageFilters += CheckIfEnemyDeath;
                    }

                    // While silenced, the enemy keeps its current genre and the index does not
                    // move.
                    if (!isSkillSilence)
                    {
                        enemyData.Enemy.Genre = GetCurentGenre(genreIndex);
                        genreIndex++;
                    }

                    if (auraEffect == null)
                    {
                        // The color is taken from the index after the increment above: index 0
                        // applies Rock, then the aura uses color slot 1.
                        auraEffect = CreateAuraEffect(effectName, GetCurrentColor(genreIndex));
                    }
                    
                    if (isSkillSilence)
                    {
                        // A silenced enemy still gets its aura object, only hidden, so
                        // SilencePassiveSkillInActive can show it again.
                        auraEffect.SetActive(false);
                    }
                }
                break;
            case Events.Enemy_Appear_Animation_Finished:
                if (enemyId == enemyData.Enemy.Id)
                {
                    // Covers the case where no aura exists yet when the appear animation ends; an
                    // existing aura is kept.
                    if (auraEffect == null)
                    {
                        auraEffect = CreateAuraEffect(effectName, GetCurrentColor(genreIndex));
                    }

                    if (isSkillSilence)
                    {
                        auraEffect.SetActive(false);
                    }
                }
                break;
            case Events.Enemy_Attacked:
                // Each unsilenced hit applies the genre at the current index, then advances. Index
                // 1 sets Jazz with color slot 1, the next hit sets Classic, and index 4 wraps back
                // to Rock.
                if (enemyId == enemyData.Enemy.Id && ! isSkillSilence)
                {
                    enemyData.Enemy.Genre = GetCurentGenre(genreIndex);

                    if (auraEffect != null)
                    {
                        ChangeParticleColor(auraEffect, GetCurrentColor(genreIndex));
                    }

                    // The explosion uses the color of the new genre; its instance is not stored.
                    CreateExplodeEffect(effectNameExplode, GetCurrentColor(genreIndex));

                    genreIndex++;
                }
                break;
            case Events.SilencePassiveSkillActive:
                if (!immuneToSilent)
                {
                    // The flag is set even when another enemy is current, so this state starts
                    // silenced when its enemy later appears.
                    isSkillSilence = true;

                    if (enemyId == enemyData.Enemy.Id)
                    {
                        // Restores the genre captured on the first GameStart.
                        enemyData.Enemy.Genre = defaultGenre;

                        if (auraEffect != null)
                        {
                            auraEffect.SetActive(false);
                        }

                        if (isSpecial)
                        {
                            enemyData.SpecialDamageFilters -= CheckIfEnemyDeath;
                        }
                    }
                }
                break;
            case Events.SilencePassiveSkillInActive:
                if (!immuneToSilent)
                {
                    isSkillSilence = false;

                    if (enemyId == enemyData.Enemy.Id)
                    {
                        // Leaving silence advances the cycle one step, the same as a hit does.
                        enemyData.Enemy.Genre = GetCurentGenre(genreIndex);
                        genreIndex++;

                        if (auraEffect != null)
                        {
                            auraEffect.SetActive(true);
                        }

                        if (isSpecial)
                        {
                            enemyData.SpecialDamageFilters += CheckIfEnemyDeath;
                        }
                    }
                }
                break;
            case Events.Enemy_Death:
                if (enemyId == enemyData.Enemy.Id)
                {
                    // Removes the filter and all six subscriptions so the dead enemy's state stops
                    // reacting, then drops the context entry under "RandomGenre" plus the id.
                    if (isSpecial)
                    {
                        DataInitializer.Instance.GameContext.EnemyData.SpecialDamageFilters -= CheckIfEnemyDeath;
                    }
                    if (auraEffect != null)
                    {
                        auraEffect.SetActive(false);
                    }
                    
                    EventManager.instance.DetachListener(this, Events.GameStart);
                    EventManager.instance.DetachListener(this, Events.Enemy_Death);
                    EventManager.instance.DetachListener(this, Events.SilencePassiveSkillActive);
                    EventManager.instance.DetachListener(this, Events.SilencePassiveSkillInActive);
                    EventManager.instance.DetachListener(this, Events.Enemy_Attacked);
                    EventManager.instance.DetachListener(this, Events.Enemy_Appear_Animation_Finished);

                    DataInitializer.Instance.GameContext.Remove("RandomGenre" + enemyId);
                }
                break;
            default:
                break;
        }

        return false;
    }

    private System.Collections.IEnumerator DelayBeforeCure(EnemyData enemyData)
    {
        // The heal runs 0.3 s after the filter capped the hit, so the enemy first sits at 1 HP.
        yield return new WaitForSeconds(0.3f);
        enemyData.Cure(enemyData.MaxHp);
    }

    /// <summary>
    /// Maps the cycle index to one of four fixed aura colors. C# % keeps the sign, so -1 stays -1
    /// and falls through to white.
    /// </summary>
    private Color GetCurrentColor(int index)
    {
        index %= 4;
        switch (index)
        {
            case 0:
                return new Color32(0xFF, 0x13, 0x13, 0xFF);
            case 1:
                return new Color32(0xEB, 0x2b, 0xFF, 0xFF);
            case 2:
                return new Color32(0x2b, 0xF6, 0xFF, 0xFF);
            case 3:
                return new Color32(0x4A, 0xFF, 0x11, 0xFF);
            default:
                break;
        }

        return Color.white;
    }

    /// <summary>
    /// Uses the same modulo as GetCurrentColor, so genre slot k pairs with color slot k; negative
    /// indexes give Genre.None.
    /// </summary>
    private Genre GetCurentGenre(int index)
    {
        index %= 4;
        switch (index)
        {
            case 0:
                return Genre.Rock;

            case 1:
                return Genre.Jazz;

            case 2:
                return Genre.Classic;
            
            case 3:
                return Genre.Country;

            default:
                return Genre.None;
        }
    }

    /// <summary>
    /// A hit that would kill the enemy without a genre that wins against its current one leaves
    /// it at 1 HP, and the enemy heals to full 0.3 seconds later.
    /// </summary>
    private void CheckIfEnemyDeath(ref Damage damage, bool prediction)
    {
        EnemyData enemyData = DataInitializer.Instance.GameContext.EnemyData;
        // Because the test is >=, a hit exactly equal to Hp counts as lethal.
        if (damage.Value >= enemyData.Hp && enemyData.CheckGenreStatus(damage) == 0)
        {
            // Only the value changes; genre, critical flag, hit and stone fields are copied. With
            // Hp 40, an 85-point hit becomes 39 and leaves 1 HP.
            damage = new Damage(enemyData.Hp - 1, damage.Genre, damage.IsCritical, damage.Hit, damage.DirectDamage, damage.StoneType, damage.StoneLevel);
            // A prediction pass gets the capped value but schedules no heal.
            if (!prediction)
            {
                // A coroutine needs a MonoBehaviour host, so the heal is started on
                // EventManager.instance.
                EventManager.instance.StartCoroutine(DelayBeforeCure(enemyData));
            }
        }
    }
}
