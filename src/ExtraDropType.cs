/// <summary>
/// Names three extra drop kinds, PhantomKey, Item and Baton, implicitly numbered 0 to 2.
/// </summary>
public enum ExtraDropType
{
    PhantomKey,
    Item,
    Baton
}
