/*
 * Numbers tag statuses explicitly, from In_Band at 0 to Option at 7.
 */
using UnityEngine;


public enum GUITagStatusType
{
    In_Band = 0,
    Feat = 1,
    Over_Rep = 2,
    Select = 3,
    No_Soul = 4,
    Not_Friend = 5,
    New = 6,
    Option = 7
}
