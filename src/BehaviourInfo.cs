/*
 * Fills a skill detail panel. SetInfo shows attack, cooldown, name, description and logo.
 * SetPassiveInfo shows name, description and logo, adds a Passive or Special tag, and hides the
 * attack and cooldown widgets. Both activate the container first and change the logo only when the
 * Resources path loads.
 */
using UnityEngine;

/// <summary>
/// Model for Behaviour Info
/// </summary>
[System.Serializable]
public class BehaviourInfo
{
    public GameObject container;
    public UILabel atkValue;
    public UILabel atkLabel;
    public UILabel cdValue;
    public UILabel cdLabel;
    public UILabel skillNameLabel;
    public UILabel skillDescLabel;
    public GameObject passive;
    public UILabel passiveLabel;
    public UISprite skillLogoSprite;
    public GUISpriteAnimation skillLogoAnimation;
    public Color passiveColor;
    public Color specialColor;

    public void SetInfo(int atk, float cd, string skillName, string skillDesc, string skillLogo)
    {
        container.SetActive(true);

        // Custom formats: 1234 becomes "1,234" and a cooldown of 2.35 becomes "2.4", while an
        // attack of 0 yields an empty string and a cooldown of 0.5 yields ".5".
        atkValue.text = atk.ToString("#,###");
        cdValue.text = cd.ToString("##.#");
        skillNameLabel.text = skillName;
        skillDescLabel.text = skillDesc;

        // If the prefab at skillLogo does not load, the sprite keeps its previous atlas and no
        // animation is started.
        if (Resources.Load<GameObject>(skillLogo) != null)
        {
            skillLogoSprite.atlas = Resources.Load<GameObject>(skillLogo).GetComponent<UIAtlas>();
            skillLogoAnimation.Play();
        }

    }

    public void SetPassiveInfo(string skillName, string skillDesc, string skillLogo, bool immuneSilent)
    {
        container.SetActive(true);
        
        skillNameLabel.text = skillName;
        skillDescLabel.text = skillDesc;

        if (Resources.Load<GameObject>(skillLogo) != null)
        {
            skillLogoSprite.atlas = Resources.Load<GameObject>(skillLogo).GetComponent<UIAtlas>();
            skillLogoAnimation.Play();
        }

        passive.SetActive(true);

        // Immune skills get the Special text and specialColor, and all others get Passive and
        // passiveColor.
        if (immuneSilent)
        {
            passiveLabel.text = Localization.Get("Special");
            passiveLabel.color = specialColor;
        }
        else
        {
            passiveLabel.text = Localization.Get("Passive");
            passiveLabel.color = passiveColor;
        }
        atkLabel.cachedGameObject.SetActive(false);
        atkValue.cachedGameObject.SetActive(false);
        cdLabel.cachedGameObject.SetActive(false);
        cdValue.cachedGameObject.SetActive(false);
    }
}
