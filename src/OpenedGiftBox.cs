/*
 * Holds what an opened gift box produced: lists of characters, keys, batons, items and BGMs, three
 * currency counts and two stamina flags. Each singular property returns the first element of its
 * matching list, or null when that list is null or empty, so callers that expect one reward don't
 * need to index the lists.
 */
using System.Collections.Generic;

public class OpenedGiftBox
{
    public Character Character
    {
        // For example, if Characters holds two entries, only the first one is returned here.
        get { return Characters != null && Characters.Count > 0 ? Characters[0] : null; }
    }

    public PhantomKey PhantomKey
    {
        get { return PhantomKeys != null && PhantomKeys.Count > 0 ? PhantomKeys[0] : null; }
    }

    public Baton Baton
    {
        get { return Batons != null && Batons.Count > 0 ? Batons[0] : null; }
    }

    public ItemGroup Item
    {
        get { return Items != null && Items.Count > 0 ? Items[0] : null; }
    }

    public AlternativeBgm AlternativeBgm
    {
        get { return AlternativeBgms != null && AlternativeBgms.Count > 0 ? AlternativeBgms[0] : null; }
    }

    public bool IsFullStamina
    {
        get;
        set;
    }

	public bool IsFullLeaderboardStamina
	{
		get;
		set;
	}

    public List<Character> Characters
    {
        get;
        set;
    }

    public List<PhantomKey> PhantomKeys
    {
		get;
		set;
	}

    public List<Baton> Batons
    {
		get;
		set;
	}

    public List<ItemGroup> Items
    {
        get;
        set;
    }

    public List<AlternativeBgm> AlternativeBgms
    {
        get;
        set;
    }

	public int Diamonds
	{
		get;
		set;
	}

	public int Coins
	{
		get;
		set;
	}

	public int Chips
	{
		get;
		set;
	}
}
