/*
 * Carries the result of a sort and filter selection. The parameterless constructor means nothing
 * was selected and leaves every list null. Each other constructor fills exactly one list along
 * with the sort type, and the character and friend forms also carry the instrument and genre
 * filters. Properties expose the stored values read-only.
 */
using System.Collections.Generic;

public class GUISortResultData
{
	private bool isSelectSort;
	private List<Character> characters;
	private List<Baton> batons;
	private List<PhantomKey> phantomkeys;
	private List<FriendData> friends;
	private GUISortFilterTypes sort;
	private MusicalInstrument mMusicainType;
	private Genre mGenre;

	public GUISortResultData ()
	{
		this.isSelectSort = false;
	}

	public GUISortResultData (List<Character> _characters, GUISortFilterTypes _sort, MusicalInstrument _types, Genre _genres)
	{
		this.isSelectSort = true;
		this.characters = _characters;
		this.sort = _sort;
		this.mMusicainType = _types;
		this.mGenre = _genres;
	}

	/// <summary>
	/// Batons and phantom keys carry no instrument or genre, so MusicianTypes and Genres return
	/// their enums' default values.
	/// </summary>
	public GUISortResultData (List<Baton> _batons, GUISortFilterTypes _sort)
	{
		this.isSelectSort = true;
		this.batons = _batons;
		this.sort = _sort;
	}

	public GUISortResultData (List<PhantomKey> _phantomkeys, GUISortFilterTypes _sort)
	{
		this.isSelectSort = true;
		this.phantomkeys = _phantomkeys;
		this.sort = _sort;
	}

	public GUISortResultData (List<FriendData> _friends, GUISortFilterTypes _sort, MusicalInstrument _types, Genre _genres)
	{
		this.isSelectSort = true;
		this.friends = _friends;
		this.sort = _sort;
		this.mMusicainType = _types;
		this.mGenre = _genres;
	}

	public bool IsSelectedSort {
		get {
			return this.isSelectSort;
		}
	}

	public GUISortFilterTypes SortFilter {
		get {
			return this.sort;
		}
	}

	public List<Character> Characters {
		get {
			return this.characters;
		}
	}

	public List<Baton> Batons {
		get {
			return this.batons;
		}
	}

	public List<PhantomKey> Phantomkeys {
		get {
			return this.phantomkeys;
		}
	}

	public List<FriendData> Friends {
		get {
			return this.friends;
		}
	}

	public MusicalInstrument MusicianTypes {
		get {
			return mMusicainType;
		}
	}

	public Genre Genres {
		get {
			return (this.mGenre);
		}
	}
}
