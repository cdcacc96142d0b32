/*
 * Declares a buff as a passive skill that also exposes a numeric id and a description.
 */
using System;

public interface Buff : PassiveSkill
{
    #region Public Properties
    int Id { get; }
    String Description { get; }
    #endregion
}
