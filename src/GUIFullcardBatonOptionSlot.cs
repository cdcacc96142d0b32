/*
 * Writes one row of a baton card's option list: a regular option in defaultColor, or the fixed
 * option in fixOptionColor, whose text stays hidden until the baton reaches max level.
 */
using UnityEngine;

public class GUIFullcardBatonOptionSlot : MonoBehaviour
{
    public UILabel descriptionLabel;
    /// <summary>
    /// These values apply only when the inspector holds no serialized colors.
    /// </summary>
    public Color defaultColor = new Color(0.3f, 0.165f, 0.043f, 1f);
    public Color fixOptionColor = new Color(0.733f, 0.137f, 0.815f, 1f);

    public void SetValueOnBatonOptionSlot(BatonOption _option)
    {
        this.descriptionLabel.text = _option.Description;
        this.descriptionLabel.color = this.defaultColor;
    }

    public void SetValueOnBatonOptionSlot(Baton _baton)
    {
        if (_baton.IsLevelMax == false)
        {
            this.descriptionLabel.text = "??? ( Reveal at Level Max )";
        }
        else
        {
            this.descriptionLabel.text = _baton.FixedOption.Description;
        }
        this.descriptionLabel.color = this.fixOptionColor;
    }
}
