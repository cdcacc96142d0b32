/*
 * Pairs a stone level with the bonus GetStoneBonus adds for it.
 */
using System;

[Serializable]
public class StoneLevelBonusMapping {
  public StoneLevel type;
  public float bonus;
}
