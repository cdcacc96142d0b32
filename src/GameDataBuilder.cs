/*
 * Collects game settings and produces GameData through Build. The settings are combo timeout,
 * per-stone-type chances, fever combo step and bonus, extra combo fade time and fever broken step.
 */
using System.Collections.Generic;
using UnityEngine;

public interface GameDataBuilder {
    #region Public Properties
    float ComboTimeout { get; set; }
    Dictionary<StoneType, float> Chances { get; set; }
    int ExtraFeverComboStep { get; set; }
    float ExtraFeverComboBonus { get; set; }
    float ExtraComboFadeTime { get; set; }
    int FeverBrokenStep { set; get; }
    #endregion

    GameData Build(); 
}
