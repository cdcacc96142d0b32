/*
 * Filters and orders lists of Character, Baton, PhantomKey and FriendData entries according to a
 * GUISortFilterTypes value plus instrument, genre and deck settings. A caller picks an overload of
 * the static GetInitSort, which dispatches to a static By* wrapper; each wrapper hands a fixed
 * sort type to MainActionSort on the lazily created Instance component. MainActionSort first
 * narrows the list through a GetFilter overload and then orders it with List.Sort and a comparison
 * lambda. Comparisons are built from small SortBy* functions that each compare one key and return
 * their last argument on a tie, so nesting them forms a priority chain whose outermost call
 * decides first. Friend lists are ordered through the Character path by their shared characters
 * and mapped back to their owners, and the singleton caches an evolution item repository and an
 * inventory the first time evolution sorting needs them.
 */
using UnityEngine;
using System;

public class GUISortFunction : MonoBehaviour
{

    /// <summary>
    /// Evolution item repository, fetched from EvolutionItemRepositoryFactory the first time
    /// SortByEvolution runs and reused for every later comparison, so the factory is not called
    /// once per pair.
    /// </summary>
    private EvolutionItemRepository evoItem;
    //inventory to check if the items are available
    private Inventory inventory;
    
    /// <summary>
    /// Lazily builds a new GameObject carrying this component on first access and returns the
    /// cached one afterwards. Every static By* wrapper goes through this property, because the
    /// filter and comparison helpers are instance methods; merely calling a sort therefore creates
    /// a scene object if none exists yet.
    /// </summary>
    static public GUISortFunction Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject obj = new GameObject("Sort Function (GUI)");
                instance = obj.AddComponent<GUISortFunction>();
            }
            return instance;
        }
    }
    /// <summary>
    /// Backing field for Instance; OnDestroy resets it so a destroyed component is never handed out
    /// again and the next access builds a fresh one.
    /// </summary>
    private static GUISortFunction instance = null;
    
    /// <summary>
    /// Unity calls this when the component's object is destroyed; clearing the static field here
    /// keeps Instance from returning a destroyed component.
    /// </summary>
    void OnDestroy()
    {
        instance = null;
    }

    /// <summary>
    /// Tears down the singleton from outside. Unity's Object.Destroy is deferred to the end of the
    /// frame, so OnDestroy is called directly as well to clear the field at once; an Instance
    /// access later in the same frame then creates a new object instead of reusing the one being
    /// destroyed.
    /// </summary>
    public void RemoveObject()
    {
        if(instance != null)
        {
            GameObject.Destroy(instance.gameObject);
            OnDestroy();
        }
    }
    
    /// <summary>
    /// Main entry for character lists: maps the sort type to its By* wrapper, passing the
    /// instrument and genre flags and the deck through unchanged. A nonzero _deck makes members of
    /// that deck sort first; 0 selects the default chain of shared character, any deck, and new
    /// items ahead of the chosen rule. Filtered results are new lists, so the caller's list is not
    /// reordered.
    /// </summary>
    public static System.Collections.Generic.List<Character> GetInitSort(System.Collections.Generic.List<Character> _characters, GUISortFilterTypes _sort, MusicalInstrument _musicianTypes, Genre _genres, int _deck = 0)
    {
        System.Collections.Generic.List<Character> characters = null;
        
        switch(_sort)
        {
            // Sort has no rule of its own for characters: BySort forwards to ByTimes, so this case
            // gives the same result as Times.
            case GUISortFilterTypes.Sort :
                characters = GUISortFunction.BySort(_characters, _musicianTypes, _genres, _deck);
                break;
                
            case GUISortFilterTypes.Name :
                characters = GUISortFunction.ByName(_characters, _musicianTypes, _genres, _deck);
                break;
                
            case GUISortFilterTypes.Times :
                characters = GUISortFunction.ByTimes(_characters, _musicianTypes, _genres, _deck);
               break;
               
            case GUISortFilterTypes.Bookmark :
                characters = GUISortFunction.ByBookmark(_characters, _musicianTypes, _genres, _deck);
                break;
                
            case GUISortFilterTypes.Type :
                characters = GUISortFunction.ByAptitude(_characters, _musicianTypes, _genres, _deck);
                break;
                
            case GUISortFilterTypes.Genre :
                characters = GUISortFunction.ByGenre(_characters, _musicianTypes, _genres, _deck);
                break;
                
            case GUISortFilterTypes.Reputation :
                characters = GUISortFunction.ByReputation(_characters, _musicianTypes, _genres, _deck);
                break;
                
            case GUISortFilterTypes.Hp :
                characters = GUISortFunction.ByHp(_characters, _musicianTypes, _genres, _deck);
                break;
                
            case GUISortFilterTypes.Rec :
                characters = GUISortFunction.ByRec(_characters, _musicianTypes, _genres, _deck);
                break;
                
            case GUISortFilterTypes.Atk :
                characters = GUISortFunction.ByAtk(_characters, _musicianTypes, _genres, _deck);
                break;
                
            case GUISortFilterTypes.Cri :
                characters = GUISortFunction.ByCri(_characters, _musicianTypes, _genres, _deck);
                break;
                
            // Evolution both filters (only characters that can evolve and are at max level remain)
            // and ranks those whose evolution cost the player can currently pay ahead of the rest.
            case GUISortFilterTypes.Evolution :
                characters = GUISortFunction.ByEvolution(_characters, _musicianTypes, _genres, _deck);
                break;
                
            case GUISortFilterTypes.Level :
                characters = GUISortFunction.ByLevel(_characters, _musicianTypes, _genres, _deck);
                break;
                
            // First and Last skip the genre filter in GetFilter and order by the numeric value of
            // Details.uid, ascending for First and descending for Last.
            case GUISortFilterTypes.First :
                characters = GUISortFunction.ByFirst(_characters, _musicianTypes, _genres, _deck);
                break;
                
            case GUISortFilterTypes.Last :
                characters = GUISortFunction.ByLast(_characters, _musicianTypes, _genres, _deck);
                break;
                
            // Sort types with no character case here (for example Option or Soul) log and return
            // the caller's own list object, unfiltered and unsorted.
            default :
                Debug.Log("case not match!!");
                characters = _characters;
                break;
        }
        
        return characters;
    }
    
    /// <summary>
    /// Reduced overload for screens without genre or deck selection: it keeps any of the four
    /// genres and uses deck 0, so the default priority chain applies. Only Sort, Name, Times, First
    /// and Last are handled; any other type logs and returns the input list itself.
    /// </summary>
    public static System.Collections.Generic.List<Character> GetInitSort(System.Collections.Generic.List<Character> _characters, GUISortFilterTypes _sort, MusicalInstrument _musicianTypes)
    {
        System.Collections.Generic.List<Character> characters = null;
        int deck = 0;
        // All four genre flags set, so FilterByGenreFilter keeps a character whose Genre equals
        // any one of these values.
        Genre genres = Genre.Rock | Genre.Jazz | Genre.Classic | Genre.Country;
        
        switch(_sort)
        {
        case GUISortFilterTypes.Sort :
            characters = GUISortFunction.BySort(_characters, _musicianTypes, genres, deck);
            break;

        case GUISortFilterTypes.Name :
            characters = GUISortFunction.ByName(_characters, _musicianTypes, genres, deck);
            break;

        case GUISortFilterTypes.Times :
            characters = GUISortFunction.ByTimes(_characters, _musicianTypes, genres, deck);
            break;

        case GUISortFilterTypes.First :
            characters = GUISortFunction.ByFirst(_characters, _musicianTypes, genres, deck);
            break;

        case GUISortFilterTypes.Last :
            characters = GUISortFunction.ByLast(_characters, _musicianTypes, genres, deck);
            break;

        default :
            Debug.Log("case not match!!");
            characters = _characters;
            break;
        }
        return characters;
    }
    
    /// <summary>
    /// Entry for baton lists. Unlike the character path, GetFilter(Baton) hands back the caller's
    /// list itself unless the type is LevelUp, so for every other type the list passed in is sorted
    /// in place and the same object is returned.
    /// </summary>
    public static System.Collections.Generic.List<Baton> GetInitSort(System.Collections.Generic.List<Baton> _batons, GUISortFilterTypes _sort, int _deck)
    {
        System.Collections.Generic.List<Baton> result = null;

        switch(_sort)
        {
            case GUISortFilterTypes.Sort :
                result = GUISortFunction.BySort(_batons, _deck);
                break;

            case GUISortFilterTypes.Name :
                result = GUISortFunction.ByName(_batons, _deck);
                break;

            case GUISortFilterTypes.Times :
                result = GUISortFunction.ByTimes(_batons, _deck);
                break;

            case GUISortFilterTypes.Bookmark :
                result = GUISortFunction.ByBookmark(_batons, _deck);
                break;

            case GUISortFilterTypes.Reputation :
                result = GUISortFunction.ByReputation(_batons, _deck);
                break;

            case GUISortFilterTypes.Hp :
                result = GUISortFunction.ByHp(_batons, _deck);
                break;

            case GUISortFilterTypes.Rec :
                result = GUISortFunction.ByRec(_batons, _deck);
                break;

            case GUISortFilterTypes.Atk :
                result = GUISortFunction.ByAtk(_batons, _deck);
                break;

            case GUISortFilterTypes.Cri :
                result = GUISortFunction.ByCri(_batons, _deck);
                break;

            // Option ranks batons by option count, where a fixed option adds one to the length of
            // Options (see SortByOption).
            case GUISortFilterTypes.Option :
                result = GUISortFunction.ByOption(_batons, _deck);
                break;

            case GUISortFilterTypes.Level :
                result = GUISortFunction.ByLevel(_batons, _deck);
                break;

            // LevelUp removes batons already at the maximum level before sorting.
            // FilterSortRule(Baton) has no LevelUp case, so each comparison logs from its default
            // branch and the order comes only from the deck and new-item keys around it.
            case GUISortFilterTypes.LevelUp :
                result = GUISortFunction.ByLevelUp(_batons, _deck);
                break;

            default :
                Debug.Log("case not match!!");
                result = _batons;
                break;
        }
        return result;
    }
    
    /// <summary>
    /// Entry for phantom key lists. GetFilter(PhantomKey) returns its input unchanged, so the
    /// caller's list is always sorted in place here; First and Last call overloads without a deck,
    /// which pass 0.
    /// </summary>
    public static System.Collections.Generic.List<PhantomKey> GetInitSort( System.Collections.Generic.List<PhantomKey> _phantomkeys, GUISortFilterTypes _sort, int _deck)
    {
        System.Collections.Generic.List<PhantomKey> result = null;
        switch(_sort)
        {
            case GUISortFilterTypes.Sort :
                result = GUISortFunction.BySort(_phantomkeys, _deck);
                break;
            case GUISortFilterTypes.Name :
                result = GUISortFunction.ByName(_phantomkeys, _deck);
                break;
            case GUISortFilterTypes.Times :
                result = GUISortFunction.ByTimes(_phantomkeys, _deck);
                break;
            case GUISortFilterTypes.Bookmark :
                result = GUISortFunction.ByBookmark(_phantomkeys, _deck);
                break;
            case GUISortFilterTypes.Level :
                result = GUISortFunction.ByLevel(_phantomkeys, _deck);
                break;
            case GUISortFilterTypes.Soul :
                result = GUISortFunction.BySoul(_phantomkeys, _deck);
                break;
            case GUISortFilterTypes.First :
                result = GUISortFunction.ByFirst(_phantomkeys);
                break;
            case GUISortFilterTypes.Last :
                result = GUISortFunction.ByLast(_phantomkeys);
                break;
            default :
                Debug.Log("case not match!!");
                result = _phantomkeys;
                break;
        }
        return result;
    }
    
    /// <summary>
    /// Entry for friend lists. There is no deck argument; the nested character sorts inside
    /// MainActionSort(FriendData) always run with deck 0. Unhandled types log and return the input
    /// list itself.
    /// </summary>
    public static System.Collections.Generic.List<FriendData> GetInitSort(System.Collections.Generic.List<FriendData> _friends, GUISortFilterTypes _sort, MusicalInstrument _musicianTypes, Genre _genres)
    {
        System.Collections.Generic.List<FriendData> friends = null;
        
        switch(_sort)
        {
            // For friends Sort means Name: BySort(FriendData) forwards to ByName.
            case GUISortFilterTypes.Sort :
                friends = GUISortFunction.BySort(_friends, _musicianTypes, _genres);
                break;
                
            case GUISortFilterTypes.Name :
                friends = GUISortFunction.ByName(_friends, _musicianTypes, _genres);
                break;
                
            case GUISortFilterTypes.Bookmark :
                friends = GUISortFunction.ByBookmark(_friends, _musicianTypes, _genres);
                break;
                
            case GUISortFilterTypes.Type :
                friends = GUISortFunction.ByAptitude(_friends, _musicianTypes, _genres);
                break;
                
            case GUISortFilterTypes.Genre :
                friends = GUISortFunction.ByGenre(_friends, _musicianTypes, _genres);
                break;
                
            case GUISortFilterTypes.Reputation :
                friends = GUISortFunction.ByReputation(_friends, _musicianTypes, _genres);
                break;
                
            case GUISortFilterTypes.Hp :
                friends = GUISortFunction.ByHp(_friends, _musicianTypes, _genres);
                break;
        
            case GUISortFilterTypes.Rec :
                friends = GUISortFunction.ByRec(_friends, _musicianTypes, _genres);
                break;
                
            case GUISortFilterTypes.Atk :
                friends = GUISortFunction.ByAtk(_friends, _musicianTypes, _genres);
                break;
                
            case GUISortFilterTypes.Cri :
                friends = GUISortFunction.ByCri(_friends, _musicianTypes, _genres);
                break;
                
            case GUISortFilterTypes.Level :
                friends = GUISortFunction.ByLevel(_friends, _musicianTypes, _genres);
                break;
                
            // ByFacebook hands Level rather than Facebook to MainActionSort, so this case takes
            // the split-and-merge branch with the character Level rule, not the Facebook branch of
            // MainActionSort.
            case GUISortFilterTypes.Facebook :
                friends = GUISortFunction.ByFacebook(_friends, _musicianTypes, _genres);
                break;
                
            case GUISortFilterTypes.LevelPlayer :
                friends = GUISortFunction.ByLevelPlayer(_friends, _musicianTypes, _genres);
                break;
                
            default :
                Debug.Log("case not match!!");
                friends = _friends;
                break;
        }
        
        return friends;
    }
    
    /// <summary>
    /// Narrows a character list before sorting and always returns a newly built list, which is why
    /// character sorts never reorder the caller's list. Filters are applied inside-out: evolution
    /// first (when selected), then instrument type, then genre.
    /// </summary>
    private System.Collections.Generic.List<Character> GetFilter(System.Collections.Generic.List<Character> _characters, GUISortFilterTypes _sort, MusicalInstrument _musicianTypes, Genre _genres)
    {
        // First and Last apply only the instrument filter, so characters of any genre remain
        // regardless of _genres.
        if(_sort == GUISortFilterTypes.First || _sort == GUISortFilterTypes.Last)
        {
            return FilterByMusicainType(_characters, _musicianTypes);
        }
        
        if(_sort == GUISortFilterTypes.Evolution)
        {
            // Evolution adds a pre-filter keeping only characters with CanEvolve and IsLevelMax
            // both true, before the instrument and genre filters run.
            return FilterByGenreFilter(FilterByMusicainType(FilterByEvolution(_characters), _musicianTypes),_genres);
        }
        
        // Every other sort type keeps characters whose MusicianType and Genre each equal one of
        // the set flags; a zero value in either flag argument yields an empty list.
        return FilterByGenreFilter(FilterByMusicainType(_characters, _musicianTypes),_genres);
    }
    
    /// <summary>
    /// Only LevelUp filters batons; any other type returns the same list object that was passed in,
    /// which MainActionSort then sorts in place.
    /// </summary>
    private System.Collections.Generic.List<Baton> GetFilter(System.Collections.Generic.List<Baton> _batons, GUISortFilterTypes _sort)
    {
        if(_sort == GUISortFilterTypes.LevelUp)
        {
            return FilterByLevelUp(_batons);
        }
        
        return _batons;
    }
    
    /// <summary>
    /// No filtering for phantom keys: the input list is returned as is and sorted in place by the
    /// caller.
    /// </summary>
    private System.Collections.Generic.List<PhantomKey> GetFilter(System.Collections.Generic.List<PhantomKey> _phantomkeys, GUISortFilterTypes _sort)
    {
        return _phantomkeys;
    }
    
    /// <summary>
    /// Splits friend entries by whether they carry a shared character. With T as Character it
    /// collects the shared characters of entries that have one; with any other T it collects the
    /// entries themselves that have no shared character. Either way the result is a new list in the
    /// input order, converted to T through Convert.ChangeType.
    /// </summary>
    public static System.Collections.Generic.List<T> GetFilter<T>(System.Collections.Generic.List<FriendData> _friends)
    {
        System.Collections.Generic.List<T> filter = new System.Collections.Generic.List<T>();
        
        if(typeof(T) == typeof(Character))
        {
            foreach(var item in _friends)
            {
                // Entries without a shared character contribute nothing to the Character list;
                // they are gathered by the other branch instead.
                if(item.shared != null)
                {
                    T t = (T)Convert.ChangeType(item.shared, typeof(T));
                    filter.Add(t);
                }
            }   
        }
        else
        {
            foreach(var item in _friends)
            {
                // The opposite test to the Character branch, so for a given input list the two
                // calls partition entries by whether shared is null.
                if(item.shared == null)
                {
                    T t = (T)Convert.ChangeType(item, typeof(T));
                    filter.Add(t);
                }
            }
        }
        
        return filter;
    }
    
    /// <summary>
    /// Keeps characters whose MusicianType equals one of the instruments set in _flags. The result
    /// is grouped by flag in check order, e.g. _flags = String | Wind gives all String characters
    /// in input order followed by all Wind characters; that grouping is then replaced by the sort.
    /// A character whose type is a combination of flags matches none of the equality tests and is
    /// dropped.
    /// </summary>
    private System.Collections.Generic.List<Character> FilterByMusicainType(System.Collections.Generic.List<Character> _input, MusicalInstrument _flags)
    {
        System.Collections.Generic.List<Character> result = new System.Collections.Generic.List<Character>();
        
        // Each instrument is tested on its own, so a character is added once at most as long as
        // its type is a single instrument value.
        if((_flags & MusicalInstrument.String) == MusicalInstrument.String)
        {
            foreach(Character character in _input)
            {
                if(character.MusicianType == MusicalInstrument.String)
                {
                    result.Add(character);
                }
            }
        }
        
        if((_flags & MusicalInstrument.Percussion) == MusicalInstrument.Percussion)
        {
            foreach(Character character in _input)
            {
                if(character.MusicianType == MusicalInstrument.Percussion)
                {
                    result.Add(character);
                }
            }
        }
        
        if((_flags & MusicalInstrument.Wind) == MusicalInstrument.Wind)
        {
            foreach(Character character in _input)
            {
                if(character.MusicianType == MusicalInstrument.Wind)
                {
                    result.Add(character);
                }
            }
        }
        
        if((_flags & MusicalInstrument.Keyboard) == MusicalInstrument.Keyboard)
        {
            foreach(Character character in _input)
            {
                if(character.MusicianType == MusicalInstrument.Keyboard)
                {
                    result.Add(character);
                }
            }
        }

        // Mystery is handled like the other instruments here; its special placement comes only
        // from SortByAptitude, which puts Mystery first.
        if((_flags & MusicalInstrument.Mystery) == MusicalInstrument.Mystery)
        {
            foreach(Character character in _input)
            {
                if(character.MusicianType == MusicalInstrument.Mystery)
                {
                    result.Add(character);
                }
            }
        }
        
        return result;
    }
    
    /// <summary>
    /// Genre counterpart of the instrument filter: keeps characters whose Genre equals one of the
    /// set flags, grouped Rock, Country, Classic, Jazz before sorting. Genres outside these four
    /// never pass, and a zero _flags returns an empty list.
    /// </summary>
    private System.Collections.Generic.List<Character> FilterByGenreFilter(System.Collections.Generic.List<Character> _input, Genre _flags)
    {
        System.Collections.Generic.List<Character> result = new System.Collections.Generic.List<Character>();

        if((_flags & Genre.Rock) == Genre.Rock)
        {
            _input.ForEach(delegate(Character c) 
                           {
                                if(c.Genre == Genre.Rock)
                                {
                                    result.Add(c);
                                }
                           }
            );
        }

        if((_flags & Genre.Country) == Genre.Country)
        {
            _input.ForEach(delegate(Character c) 
                           {
                                if(c.Genre == Genre.Country)
                                {
                                   result.Add(c);
                                }
                           }
            );
        }

        if((_flags & Genre.Classic) == Genre.Classic)
        {
            _input.ForEach(delegate(Character c) 
                           {
                                if(c.Genre == Genre.Classic)
                                {
                                    result.Add(c);
                                }
                           }
            );
        }

        if((_flags & Genre.Jazz) == Genre.Jazz)
        {
            _input.ForEach(delegate(Character c) 
                         {
                                if(c.Genre == Genre.Jazz)
                                {
                                   result.Add(c);
                                }
                          }
            );
        }
        
        return result;
    }

    /// <summary>
    /// Keeps only characters that both can evolve and have reached their maximum level; whether the
    /// player can afford the evolution is decided later by SortByEvolution and affects order, not
    /// membership.
    /// </summary>
    private System.Collections.Generic.List<Character> FilterByEvolution(System.Collections.Generic.List<Character> _character)
    {

        System.Collections.Generic.List<Character> result = new System.Collections.Generic.List<Character>();

        foreach (Character character in _character) 
        {
            if(character.CanEvolve && character.IsLevelMax)
            {
                result.Add(character);
            }
        }

        return result;
    }
    
    /// <summary>
    /// Keeps batons whose Level is strictly below the maximum read from
    /// GUISpriteNameResident.Instance, e.g. with a maximum of 50 a level-49 baton stays and a
    /// level-50 one is removed. The maximum is read again for each baton.
    /// </summary>
    private System.Collections.Generic.List<Baton> FilterByLevelUp(System.Collections.Generic.List<Baton> _batons)
    {
        System.Collections.Generic.List<Baton> result = new System.Collections.Generic.List<Baton>();
        
        foreach(Baton baton in _batons)
        {
            if(baton.Level < GUISpriteNameResident.Instance.MaxBatonLevel)
            {
                result.Add(baton);
            }
        }
        return result;   
    }
    
    /// <summary>
    /// Copies every friend into a new list without testing any field, so its result always has the
    /// same entries and order as the input.
    /// </summary>
    private System.Collections.Generic.List<FriendData> FilterByFacebook(System.Collections.Generic.List<FriendData> _friends)
    {
        System.Collections.Generic.List<FriendData> result = new System.Collections.Generic.List<FriendData>();
        foreach(FriendData friend in _friends)
        {
            result.Add(friend);
        }
        return result;
    }
    
    /// <summary>
    /// Character, baton and phantom key BySort all forward to the matching ByTimes, so the default
    /// order is newest first after the deck and new-item keys.
    /// </summary>
    public static System.Collections.Generic.List<Character> BySort(System.Collections.Generic.List<Character> _characters, MusicalInstrument _musicianTypes, Genre _genres, int _deck)
    {
        return GUISortFunction.ByTimes(_characters, _musicianTypes, _genres, _deck);
    }
    public static System.Collections.Generic.List<Baton> BySort(System.Collections.Generic.List<Baton> _batons, int _deck)
    {
        return GUISortFunction.ByTimes(_batons, _deck);
    }
    public static System.Collections.Generic.List<PhantomKey> BySort(System.Collections.Generic.List<PhantomKey> _phantomkeys, int _deck)
    {
        return GUISortFunction.ByTimes(_phantomkeys, _deck);
    }
    /// <summary>
    /// Friend BySort forwards to ByName instead, because friend entries have no creation date to
    /// compare.
    /// </summary>
    public static System.Collections.Generic.List<FriendData> BySort(System.Collections.Generic.List<FriendData> _friends, MusicalInstrument _musicianTypes, Genre _genres)
    {
        return GUISortFunction.ByName(_friends, _musicianTypes, _genres);
    }

    
    /// <summary>
    /// Thin wrapper: fixes the sort type to Name and delegates to the singleton's MainActionSort;
    /// the other By* wrappers below follow the same pattern with their own type.
    /// </summary>
    public static System.Collections.Generic.List<Character> ByName(System.Collections.Generic.List<Character> _characters, MusicalInstrument _musicianTypes, Genre _genres, int _deck)
    {
        System.Collections.Generic.List<Character> result = Instance.MainActionSort(_characters, GUISortFilterTypes.Name, _musicianTypes, _genres, _deck);     
        return result;
    }
    public static System.Collections.Generic.List<Baton> ByName(System.Collections.Generic.List<Baton> _batons, int _deck)
    {
        System.Collections.Generic.List<Baton> result = Instance.MainActionSort(_batons, GUISortFilterTypes.Name, _deck);     
        return result;    
    }
    public static System.Collections.Generic.List<PhantomKey> ByName(System.Collections.Generic.List<PhantomKey> _phantomkeys, int _deck)
    {
        System.Collections.Generic.List<PhantomKey> result = Instance.MainActionSort(_phantomkeys, GUISortFilterTypes.Name, _deck);     
        return result;    
    }
    public static System.Collections.Generic.List<FriendData> ByName(System.Collections.Generic.List<FriendData> _friends, MusicalInstrument _musicianTypes, Genre _genres)
    {
        System.Collections.Generic.List<FriendData> result = Instance.MainActionSort(_friends, GUISortFilterTypes.Name, _musicianTypes, _genres);     
        return result;    
    }

    public static System.Collections.Generic.List<Character> ByTimes(System.Collections.Generic.List<Character> _characters, MusicalInstrument _musicianTypes, Genre _genres, int _deck)
    {
        return Instance.MainActionSort(_characters, GUISortFilterTypes.Times, _musicianTypes, _genres, _deck);
    }
    public static System.Collections.Generic.List<Baton> ByTimes(System.Collections.Generic.List<Baton> _batons, int _deck)
    {
        return Instance.MainActionSort(_batons, GUISortFilterTypes.Times, _deck);
    }
    public static System.Collections.Generic.List<PhantomKey> ByTimes(System.Collections.Generic.List<PhantomKey> _phantomkeys, int _deck)
    {
        return Instance.MainActionSort(_phantomkeys, GUISortFilterTypes.Times, _deck);
    }
    
    public static System.Collections.Generic.List<Character> ByBookmark(System.Collections.Generic.List<Character> _characters, MusicalInstrument _musicianTypes, Genre _genres, int _deck)
    {
        System.Collections.Generic.List<Character> result = Instance.MainActionSort(_characters, GUISortFilterTypes.Bookmark, _musicianTypes, _genres, _deck);
        return result;
    }
    public static System.Collections.Generic.List<Baton> ByBookmark(System.Collections.Generic.List<Baton> _batons, int _deck)
    {
        System.Collections.Generic.List<Baton> result = Instance.MainActionSort(_batons, GUISortFilterTypes.Bookmark, _deck);
        return result;
    }
    public static System.Collections.Generic.List<PhantomKey> ByBookmark(System.Collections.Generic.List<PhantomKey> _phantomkeys, int _deck)
    {
        System.Collections.Generic.List<PhantomKey> result = Instance.MainActionSort(_phantomkeys, GUISortFilterTypes.Bookmark, _deck);
        return result;
    }
    public static System.Collections.Generic.List<FriendData> ByBookmark(System.Collections.Generic.List<FriendData> _friends, MusicalInstrument _musicianTypes, Genre _genres)
    {
        System.Collections.Generic.List<FriendData> result = Instance.MainActionSort(_friends, GUISortFilterTypes.Bookmark, _musicianTypes, _genres);
        return result;
    }
    
    /// <summary>
    /// Aptitude uses the Type sort type, whose rule is GeneralRules with instrument type as the
    /// first key.
    /// </summary>
    public static System.Collections.Generic.List<Character> ByAptitude(System.Collections.Generic.List<Character> _characters, MusicalInstrument _musicianTypes, Genre _genres, int _deck)
    {
        System.Collections.Generic.List<Character> result = Instance.MainActionSort(_characters, GUISortFilterTypes.Type, _musicianTypes, _genres, _deck);
        return result;
    }
    public static System.Collections.Generic.List<FriendData> ByAptitude(System.Collections.Generic.List<FriendData> _friends, MusicalInstrument _musicianTypes, Genre _genres)
    {
        System.Collections.Generic.List<FriendData> result = Instance.MainActionSort(_friends, GUISortFilterTypes.Type, _musicianTypes, _genres);
        return result;
    }
    
    public static System.Collections.Generic.List<Character> ByGenre(System.Collections.Generic.List<Character> _characters, MusicalInstrument _musicianTypes, Genre _genres, int _deck)
    {
        System.Collections.Generic.List<Character> result = Instance.MainActionSort(_characters, GUISortFilterTypes.Genre, _musicianTypes, _genres, _deck);
        return result;
    }
    public static System.Collections.Generic.List<FriendData> ByGenre(System.Collections.Generic.List<FriendData> _friends, MusicalInstrument _musicianTypes, Genre _genres)
    {
        System.Collections.Generic.List<FriendData> result = Instance.MainActionSort(_friends, GUISortFilterTypes.Genre, _musicianTypes, _genres);
        return result;
    }

    public static System.Collections.Generic.List<Character> ByReputation(System.Collections.Generic.List<Character> _characters, MusicalInstrument _musicianTypes, Genre _genres, int _deck)
    {
        System.Collections.Generic.List<Character> result = Instance.MainActionSort(_characters, GUISortFilterTypes.Reputation, _musicianTypes, _genres, _deck);
        return result;
    }
    public static System.Collections.Generic.List<Baton> ByReputation(System.Collections.Generic.List<Baton> _baton, int _deck)
    {
        System.Collections.Generic.List<Baton> result = Instance.MainActionSort(_baton, GUISortFilterTypes.Reputation, _deck);
        return result;
    }
    public static System.Collections.Generic.List<FriendData> ByReputation(System.Collections.Generic.List<FriendData> _friends, MusicalInstrument _musicianTypes, Genre _genres)
    {
        System.Collections.Generic.List<FriendData> result = Instance.MainActionSort(_friends, GUISortFilterTypes.Reputation, _musicianTypes, _genres);
        return result;
    }
    
    public static System.Collections.Generic.List<Character> ByHp(System.Collections.Generic.List<Character> _characters, MusicalInstrument _musicianTypes, Genre _genres, int _deck)
    {
        System.Collections.Generic.List<Character> result = Instance.MainActionSort(_characters, GUISortFilterTypes.Hp, _musicianTypes, _genres, _deck);
        return result;
    }
    public static System.Collections.Generic.List<Baton> ByHp(System.Collections.Generic.List<Baton> _baton, int _deck)
    {
        System.Collections.Generic.List<Baton> result = Instance.MainActionSort(_baton, GUISortFilterTypes.Hp, _deck);
        return result;
    }
    public static System.Collections.Generic.List<FriendData> ByHp(System.Collections.Generic.List<FriendData> _friends, MusicalInstrument _musicianTypes, Genre _genres)
    {
        System.Collections.Generic.List<FriendData> result = Instance.MainActionSort(_friends, GUISortFilterTypes.Hp, _musicianTypes, _genres);
        return result;
    }

    public static System.Collections.Generic.List<Character> ByRec(System.Collections.Generic.List<Character> _characters, MusicalInstrument _musicianTypes, Genre _genres, int _deck)
    {
        System.Collections.Generic.List<Character> result = Instance.MainActionSort(_characters, GUISortFilterTypes.Rec, _musicianTypes, _genres, _deck);
        return result;
    }
    public static System.Collections.Generic.List<Baton> ByRec(System.Collections.Generic.List<Baton> _baton, int _deck)
    {
        System.Collections.Generic.List<Baton> result = Instance.MainActionSort(_baton, GUISortFilterTypes.Rec, _deck);
        return result;
    }
    public static System.Collections.Generic.List<FriendData> ByRec(System.Collections.Generic.List<FriendData> _friends, MusicalInstrument _musicianTypes, Genre _genres)
    {
        System.Collections.Generic.List<FriendData> result = Instance.MainActionSort(_friends, GUISortFilterTypes.Rec, _musicianTypes, _genres);
        return result;
    }
    
    public static System.Collections.Generic.List<Character> ByAtk(System.Collections.Generic.List<Character> _characters, MusicalInstrument _musicianTypes, Genre _genres, int _deck)
    {
        System.Collections.Generic.List<Character> result = Instance.MainActionSort(_characters, GUISortFilterTypes.Atk, _musicianTypes, _genres, _deck);
        return result;
    }
    public static System.Collections.Generic.List<Baton> ByAtk(System.Collections.Generic.List<Baton> _baton, int _deck)
    {
        System.Collections.Generic.List<Baton> result = Instance.MainActionSort(_baton, GUISortFilterTypes.Atk, _deck);
        return result;
    }
    public static System.Collections.Generic.List<FriendData> ByAtk(System.Collections.Generic.List<FriendData> _friends, MusicalInstrument _musicianTypes, Genre _genres)
    {
        System.Collections.Generic.List<FriendData> result = Instance.MainActionSort(_friends, GUISortFilterTypes.Atk, _musicianTypes, _genres);
        return result;
    }
    
    public static System.Collections.Generic.List<Character> ByCri(System.Collections.Generic.List<Character> _characters, MusicalInstrument _musicianTypes, Genre _genres, int _deck)
    {
        System.Collections.Generic.List<Character> result = Instance.MainActionSort(_characters, GUISortFilterTypes.Cri, _musicianTypes, _genres, _deck);
        return result;
    }
    public static System.Collections.Generic.List<Baton> ByCri(System.Collections.Generic.List<Baton> _baton, int _deck)
    {
        System.Collections.Generic.List<Baton> result = Instance.MainActionSort(_baton, GUISortFilterTypes.Cri, _deck);
        return result;
    }
    public static System.Collections.Generic.List<FriendData> ByCri(System.Collections.Generic.List<FriendData> _friends, MusicalInstrument _musicianTypes, Genre _genres)
    {
        System.Collections.Generic.List<FriendData> result = Instance.MainActionSort(_friends, GUISortFilterTypes.Cri, _musicianTypes, _genres);
        return result;
    }
    
    /// <summary>
    /// Only a character version exists; batons, phantom keys and friends have no evolution sort.
    /// </summary>
    public static System.Collections.Generic.List<Character> ByEvolution(System.Collections.Generic.List<Character> _characters, MusicalInstrument _musicianTypes, Genre _genres, int _deck)
    {
        System.Collections.Generic.List<Character> result = Instance.MainActionSort(_characters, GUISortFilterTypes.Evolution, _musicianTypes, _genres, _deck);
        return result;
    }
    
    public static System.Collections.Generic.List<Baton> ByOption(System.Collections.Generic.List<Baton> _baton, int _deck)
    {
        System.Collections.Generic.List<Baton> result = Instance.MainActionSort(_baton, GUISortFilterTypes.Option, _deck);
        return result;
    }
    
    public static System.Collections.Generic.List<Character> ByLevel(System.Collections.Generic.List<Character> _characters, MusicalInstrument _musicianTypes, Genre _genres, int _deck)
    {
        System.Collections.Generic.List<Character> result = Instance.MainActionSort(_characters, GUISortFilterTypes.Level, _musicianTypes, _genres, _deck);
        return result;
    }
    public static System.Collections.Generic.List<Baton> ByLevel(System.Collections.Generic.List<Baton> _batons, int _deck)
    {
        System.Collections.Generic.List<Baton> result = Instance.MainActionSort(_batons, GUISortFilterTypes.Level, _deck);
        return result;
    }
    public static System.Collections.Generic.List<PhantomKey> ByLevel(System.Collections.Generic.List<PhantomKey> _phantomkeys, int _deck)
    {
        System.Collections.Generic.List<PhantomKey> result = Instance.MainActionSort(_phantomkeys, GUISortFilterTypes.Level, _deck);
        return result;
    }
    public static System.Collections.Generic.List<FriendData> ByLevel(System.Collections.Generic.List<FriendData> _friends, MusicalInstrument _musicianTypes, Genre _genres)
    {
        System.Collections.Generic.List<FriendData> result = Instance.MainActionSort(_friends, GUISortFilterTypes.Level, _musicianTypes, _genres);
        return result;
    }
    
    public static System.Collections.Generic.List<Baton> ByLevelUp(System.Collections.Generic.List<Baton> _batons, int _deck)
    {
        System.Collections.Generic.List<Baton> result = Instance.MainActionSort(_batons, GUISortFilterTypes.LevelUp, _deck);
        return result;
    }
    
    public static System.Collections.Generic.List<PhantomKey> BySoul(System.Collections.Generic.List<PhantomKey> _phantomkeys, int _deck)
    {
        System.Collections.Generic.List<PhantomKey> result = Instance.MainActionSort(_phantomkeys, GUISortFilterTypes.Soul, _deck);
        return result;
    }

    /// <summary>
    /// Passes Level instead of Facebook, so the result is the split-and-merge friend order with the
    /// character Level rule; the Facebook branch of MainActionSort is reached only if a caller
    /// passes Facebook to MainActionSort directly.
    /// </summary>
    public static System.Collections.Generic.List<FriendData> ByFacebook(System.Collections.Generic.List<FriendData> _friends, MusicalInstrument _musicianTypes, Genre _genres)
    {
        System.Collections.Generic.List<FriendData> result = Instance.MainActionSort(_friends, GUISortFilterTypes.Level, _musicianTypes, _genres);
        return result;
    }
    
    public static System.Collections.Generic.List<FriendData> ByLevelPlayer(System.Collections.Generic.List<FriendData> _friends, MusicalInstrument _musicianTypes, Genre _genres)
    {
        System.Collections.Generic.List<FriendData> result = Instance.MainActionSort(_friends, GUISortFilterTypes.LevelPlayer, _musicianTypes, _genres);
        return result;
    }
    
    public static System.Collections.Generic.List<Character> ByFirst(System.Collections.Generic.List<Character> _characters, MusicalInstrument _musicianTypes, Genre _genres, int _deck)
    {
        System.Collections.Generic.List<Character> result = Instance.MainActionSort(_characters, GUISortFilterTypes.First, _musicianTypes, _genres, _deck);
        return result;
    }
    /// <summary>
    /// Phantom key First and Last take no deck and pass 0, so the default chain of any deck and new
    /// items applies ahead of the uid order.
    /// </summary>
    public static System.Collections.Generic.List<PhantomKey> ByFirst(System.Collections.Generic.List<PhantomKey> _phantomkeys)
    {
        System.Collections.Generic.List<PhantomKey> result = Instance.MainActionSort(_phantomkeys, GUISortFilterTypes.First, 0);
        return result;
    }
    
    public static System.Collections.Generic.List<Character> ByLast(System.Collections.Generic.List<Character> _characters, MusicalInstrument _musicianTypes, Genre _genres, int _deck)
    {
        System.Collections.Generic.List<Character> result = Instance.MainActionSort(_characters, GUISortFilterTypes.Last, _musicianTypes, _genres, _deck);
        return result;
    }
    public static System.Collections.Generic.List<PhantomKey> ByLast(System.Collections.Generic.List<PhantomKey> _phantomkeys)
    {
        System.Collections.Generic.List<PhantomKey> result = Instance.MainActionSort(_phantomkeys, GUISortFilterTypes.Last, 0);
        return result;
    }
    
    /// <summary>
    /// Filters, then sorts the filtered copy in place. Each SortBy* call compares one key and
    /// returns its last argument on a tie, and arguments are evaluated first, so every key in the
    /// chain is computed for each pair but the outermost non-tie wins. With a deck selected the
    /// priority is membership in that deck, then the shared character, then the chosen rule;
    /// otherwise it is the shared character, any deck membership, new items, then the rule.
    /// </summary>
    private System.Collections.Generic.List<Character> MainActionSort(System.Collections.Generic.List<Character> _characters, GUISortFilterTypes _sort, MusicalInstrument _musicianTypes, Genre _genres, int _deck)
    {
        System.Collections.Generic.List<Character> filter_characters = GetFilter(_characters, _sort, _musicianTypes, _genres);
        
        if(_deck != 0)
        {
            filter_characters.Sort((x, y) =>
                                    {
                                        // Identical entries compare equal straight away, which
                                        // keeps compare(x, x) at 0 as List.Sort expects and skips
                                        // the whole chain, including the evolution lookup.
                                        if(x == y)
                                        {
                                            return 0;
                                        }
                                        // Deck mode: SortByDeckName is outermost, so members of
                                        // _deck always precede non-members; the new-item key is
                                        // not part of this chain.
                                        return SortByDeckName(_deck, x, y, SortByFeat(x, y, FilterSortRule(x, y, _sort)));
                                    }
            );
        }
        else
        {
            filter_characters.Sort((x, y) =>
                                    {
                                        if(x == y)
                                        {
                                            return 0;
                                        }
                                        // Default mode: the shared character sorts first, then
                                        // anything placed in some deck, then new items, and only
                                        // ties on all three reach the sort-type rule.
                                        return SortByFeat(x, y , SortByDeck(x, y, SortByNew(x, y, FilterSortRule(x, y, _sort))));
                                    }
            );
        }
        
        return filter_characters;
    }
    
    /// <summary>
    /// Baton version of the same filter-then-sort flow, without the shared-character key. The
    /// filtered list may be the caller's own list (any type but LevelUp), in which case the
    /// caller's list is reordered.
    /// </summary>
    private System.Collections.Generic.List<Baton> MainActionSort(System.Collections.Generic.List<Baton> _batons, GUISortFilterTypes _sort, int _deck)
    {
        System.Collections.Generic.List<Baton> filter_characters = GetFilter(_batons, _sort);
        
        if(_deck != 0)
        {
            filter_characters.Sort((x, y) =>
                                    {
                                        if(x == y)
                                        {
                                            return 0;
                                        }
                                        // Deck mode: batons whose Decks contain _deck come first,
                                        // then the sort-type rule.
                                        return SortByDeckName(_deck, x, y, FilterSortRule(x, y, _sort));
                                    }
            );
        }
        else
        {
            filter_characters.Sort((x, y) =>
                                    {
                                        if(x == y)
                                        {
                                            return 0;
                                        }
                                        // Default mode: batons in any deck first, then new ones,
                                        // then the sort-type rule.
                                        return SortByDeck(x, y, SortByNew(x, y, FilterSortRule(x, y, _sort)));
                                    }
            );
        }
        return filter_characters;
    }
    
    /// <summary>
    /// Phantom key version: GetFilter returns the input list, so this always sorts the caller's
    /// list in place and returns it.
    /// </summary>
    private System.Collections.Generic.List<PhantomKey> MainActionSort(System.Collections.Generic.List<PhantomKey> _phantomkeys, GUISortFilterTypes _sort, int _deck)
    {
        System.Collections.Generic.List<PhantomKey> filter_characters = GetFilter(_phantomkeys, _sort);
        
        if(_deck != 0)
        {
            filter_characters.Sort((x, y) =>
                                    {
                                        if(x == y)
                                        {
                                            return 0;
                                        }
                                        return SortByDeckName(_deck, x, y, FilterSortRule(x, y, _sort));
                                    }
            );
        }
        else
        {
            filter_characters.Sort((x, y) =>
                                    {
                                        if(x == y)
                                        {
                                            return 0;
                                        }
                                        return SortByDeck(x, y, SortByNew(x, y, FilterSortRule(x, y, _sort)));
                                    }
            );
        }
        return filter_characters;
    }

    /// <summary>
    /// Orders friend entries in three blocks for most sort types. Entries whose shared character
    /// survives the instrument and genre filters are ranked through the Character sort and mapped
    /// back to their owners, non-friends' entries first and friends' entries second; entries
    /// without a shared character follow, ordered by the friend rule. LevelPlayer and Facebook
    /// instead sort a plain copy of every entry with the friend rule.
    /// </summary>
    private System.Collections.Generic.List<FriendData> MainActionSort(System.Collections.Generic.List<FriendData> _friends, GUISortFilterTypes _sort, MusicalInstrument _musicianTypes, Genre _genres)
    {
        System.Collections.Generic.List<FriendData> filter_friends = new System.Collections.Generic.List<FriendData>();
        
        // Every sort type except LevelPlayer and Facebook takes the split-and-merge branch,
        // including types the character rule has no case for.
        if(_sort != GUISortFilterTypes.LevelPlayer && _sort != GUISortFilterTypes.Facebook)
        {    
            // The false call keeps entries with isFriend false and the true call those with
            // isFriend true, splitting the input into two disjoint groups.
            System.Collections.Generic.List<FriendData> friends = getFriended(_friends, false);
            System.Collections.Generic.List<FriendData> shareFriends = getFriended(_friends, true);
            
            // Character sorts run with deck 0, so the shared character, deck and new-item keys
            // order these before the sort-type rule. GetFilter(Character) applies the instrument
            // and genre flags here, so an owner whose shared character fails them is left out of
            // the result.
            System.Collections.Generic.List<Character> invitation = MainActionSort(GetFilter<Character>(friends), _sort, _musicianTypes, _genres, 0);
            System.Collections.Generic.List<Character> sharedFriends = MainActionSort(GetFilter<Character>(shareFriends), _sort, _musicianTypes, _genres, 0);
            // Entries with no shared character are not filtered by instrument or genre; they are
            // only ordered by FilterSortRule(FriendData).
            System.Collections.Generic.List<FriendData> sort_friends = GetFilter<FriendData>(_friends);
            sort_friends.Sort((x, y) =>
                               {
                                    if(x == y)
                                    {
                                        return 0;
                                    }
                                    return FilterSortRule(x, y, _sort);
                               }
            );
            
            // Converts the sorted characters back to their owning entries while keeping the
            // character order.
            System.Collections.Generic.List<FriendData> result_invitation = FindOwner(_friends, invitation);
            System.Collections.Generic.List<FriendData> result_sharedFriends = FindOwner(_friends, sharedFriends);
            
            // Concatenation order fixes the block layout: sorted non-friend sharers, then sorted
            // friend sharers, then entries without a shared character.
            foreach(var item in result_invitation)
            {
                filter_friends.Add(item);
            }
            
            foreach(var item in result_sharedFriends)
            {
                filter_friends.Add(item);
            }
            
            foreach(var item in sort_friends)
            {
                filter_friends.Add(item);
            }
        }
        else
        {    
            // LevelPlayer and Facebook skip the character path entirely, so instrument and genre
            // flags have no effect on these two types.
            System.Collections.Generic.List<FriendData> friends = null;
            
            if(_sort == GUISortFilterTypes.Facebook)
            {
                // FilterByFacebook copies every entry, so both types start from the full list;
                // only the friend rule chosen below differs.
                friends = FilterByFacebook(_friends);
            }
            else
            {
                friends = _friends;
            }
            
            foreach(var item in friends)
            {
                filter_friends.Add(item);
            }

            // Sorting the new filter_friends list leaves the caller's list order untouched.
            filter_friends.Sort((x, y) =>
                            {
                                if(x == y)
                                {
                                    return 0;
                                }
                                return FilterSortRule(x, y, _sort);
                            }
            );
        }
        return filter_friends;
    }
    
    /// <summary>
    /// Returns the entries whose isFriend equals _isFriended, in input order, as a new list.
    /// </summary>
    private System.Collections.Generic.List<FriendData> getFriended(System.Collections.Generic.List<FriendData> _friends, bool _isFriended)
    {
        System.Collections.Generic.List<FriendData> result = new System.Collections.Generic.List<FriendData>();
        
        foreach(var item in _friends)
        {
            if(_isFriended)
            {
                if(item.isFriend)
                {
                    result.Add(item);
                }
            }
            else
            {
                if(item.isFriend == false)
                {
                    result.Add(item);
                }   
            }
        }
        return result;
    }
    
    /// <summary>
    /// For each character in order, finds the first entry in _friends whose shared character is the
    /// same one under ==, and appends that entry. The result therefore follows the sorted character
    /// order; characters with no owner add nothing. The nested scan costs up to characters times
    /// entries comparisons.
    /// </summary>
    private System.Collections.Generic.List<FriendData> FindOwner(System.Collections.Generic.List<FriendData> _friends, System.Collections.Generic.List<Character> _charaters)
    {
        System.Collections.Generic.List<FriendData> result = new System.Collections.Generic.List<FriendData>();
        
        for(int i = 0; i < _charaters.Count; i++)
        {
            for(int j = 0; j < _friends.Count; j++)
            {
                if(_friends[j].shared != null)
                {
                    Character characters = _friends[j].shared;
                    Character character = _charaters[i];
                    
                    if(characters == character)
                    {
                        result.Add(_friends[j]);
                        // Stops at the first owner, so each character contributes at most one
                        // entry.
                        break;
                    }
                }
            }
        }
        
        return result;
    }

    /// <summary>
    /// Selects the character comparison chain for a sort type. Most types put their own key in
    /// front of GeneralRules, so equal values fall back to instrument type, name, stars, genre,
    /// level and creation date in that order. Genre, Reputation and Level use dedicated chains that
    /// move their key to the front.
    /// </summary>
    private int FilterSortRule(Character x, Character y, GUISortFilterTypes _sort)
    {
        int result = 0;
        switch(_sort)
        {
            case GUISortFilterTypes.Name :
                result = SortByName(x, y, GeneralRules(x, y));
                break;

            case GUISortFilterTypes.Times :
                result = SortByTimes(x, y, GeneralRules(x, y));
                break;
                
            case GUISortFilterTypes.Bookmark :
                result = SortByBookmark(x, y, GeneralRules(x, y));
                break;
                
            // Type needs no extra key because GeneralRules already starts with instrument type.
            case GUISortFilterTypes.Type :
                result = GeneralRules(x, y);
                break;
                
            case GUISortFilterTypes.Genre :
                result = GenreRule(x, y);
                break;
                
            case GUISortFilterTypes.Reputation :
                result = ReputationRule(x, y);
                break;
                
            case GUISortFilterTypes.Hp :
                result = SortByHp(x, y, GeneralRules(x, y));
                break;
            
            case GUISortFilterTypes.Rec :
                result = SortByRec(x, y, GeneralRules(x, y));
                break;
                
            case GUISortFilterTypes.Atk :
                result = SortByAtk(x, y, GeneralRules(x, y));
                break;
                
            case GUISortFilterTypes.Cri :
                result = SortByCri(x, y, GeneralRules(x, y));
                break;
                
            case GUISortFilterTypes.Evolution :
                result = SortByEvolution(x, y, GeneralRules(x, y));
                break;
                
            case GUISortFilterTypes.Level :
                result = LevelRule(x, y);
                break;
                
            case GUISortFilterTypes.First :
                result = SortByFirst(x, y, GeneralRules(x, y));
                break;
                
            case GUISortFilterTypes.Last :
                result = SortByLast(x, y, GeneralRules(x, y));
                break;
                
            // Unknown types make every pair compare equal and log on each comparison, so only the
            // keys around this rule (deck, shared character, new) decide the order.
            default :
                Debug.Log("case not match!");
                result = 0;
                break;
        }
        
        return result;
    }

    /// <summary>
    /// Baton comparison chains. Name is just GeneralRules, whose first key is already the name;
    /// Reputation, Option and Level use chains that promote their own key.
    /// </summary>
    private int FilterSortRule(Baton x, Baton y, GUISortFilterTypes _sort)
    {
        int result = 0;
        switch(_sort)
        {
            case GUISortFilterTypes.Name :
                result = GeneralRules(x, y);
                break;

            case GUISortFilterTypes.Times :
                result = SortByTimes(x, y, GeneralRules(x, y));
                break;
            
            case GUISortFilterTypes.Bookmark :
                result = SortByBookmark(x, y, GeneralRules(x, y));
                break;
               
            case GUISortFilterTypes.Reputation :
                result = ReputationRule(x, y);
                break;
                
            case GUISortFilterTypes.Hp :
                result = SortByHp(x, y, GeneralRules(x, y));
                break;
            
            case GUISortFilterTypes.Rec :
                result = SortByRec(x, y, GeneralRules(x, y));
                break;
                
            case GUISortFilterTypes.Atk :
                result = SortByAtk(x, y, GeneralRules(x, y));
                break;
                
            case GUISortFilterTypes.Cri :
                result = SortByCri(x, y, GeneralRules(x, y));
                break;
                
            case GUISortFilterTypes.Option :
                result = OptionRule(x, y);
                break;

            case GUISortFilterTypes.Level :
                result = LevelRule(x, y);
                break;
                
            // LevelUp also lands here and returns 0 for every pair, logging each time.
            default :
                Debug.Log("case not match!");
                result = 0;
                break;
        }
        
        return result;
    }
    
    /// <summary>
    /// Phantom key comparison chains: GeneralRules orders by EnemyUid, then level, then creation
    /// date, and most types put their own key in front of it.
    /// </summary>
    private int FilterSortRule(PhantomKey x, PhantomKey y, GUISortFilterTypes _sort)
    {
        int result = 0;
        switch(_sort)
        {
            case GUISortFilterTypes.Name :
                result = SortByName(x, y, GeneralRules(x, y));
                break;

            case GUISortFilterTypes.Times :
                result = SortByTimes(x, y, GeneralRules(x, y));
                break;
            
            case GUISortFilterTypes.Bookmark :
                result = SortByBookmark(x, y, GeneralRules(x, y));
                break;
           
            // LevelRule puts level first, then EnemyUid, durability and creation date.
            case GUISortFilterTypes.Level :
                result = LevelRule(x, y);
                break;
                
            case GUISortFilterTypes.Soul :
                result = SortBySoul(x, y, GeneralRules(x, y));
                break;
                
            case GUISortFilterTypes.First :
                result = SortByFirst(x, y, GeneralRules(x, y));
                break;
                
            case GUISortFilterTypes.Last :
                result = SortByLast(x, y, GeneralRules(x, y));
                break;
                
            default :
                Debug.Log("case not match!");
                result = 0;
                break;
        }
        
        return result;
    }

    /// <summary>
    /// Friend comparison chains, each wrapped in SortByFriended, so entries with isFriend false
    /// precede friends before any other key is considered.
    /// </summary>
    private int FilterSortRule(FriendData x, FriendData y, GUISortFilterTypes _sort)
    {
        int result = 0;
        switch(_sort)
        {
            case GUISortFilterTypes.Name :
                result = SortByFriended(x, y, SortByName(x, y, GeneralRules(x, y)));
                break;
                
            case GUISortFilterTypes.Facebook :
                // Facebook compares usernames in descending order, ahead of GeneralRules'
                // ascending name, so the ascending comparison only matters for equal usernames.
                result = SortByFriended(x, y, SortByFacebook(x, y, GeneralRules(x, y)));
                break;
            
            case GUISortFilterTypes.LevelPlayer :
                result = SortByFriended(x, y, SortByLevelPlayer(x, y, GeneralRules(x, y)));
                break;
            
            // Every other type (for example Hp when reached through the split branch) compares by
            // friend flag, then username, then player level, and logs on each comparison.
            default :
                Debug.Log(" friend other case match!");
                result = SortByFriended(x, y, GeneralRules(x, y));
                break;
        }
        return result;
    }
    
    /// <summary>
    /// Default character order. The outermost call decides first, so priority reads outside-in:
    /// instrument type (Mystery, String, Percussion, Wind, Keyboard), name ascending, stars
    /// descending, genre (Rock, Country, Classic, Jazz), level descending, creation date newest
    /// first.
    /// </summary>
    private int GeneralRules(Character x, Character y)
    {
        return SortByAptitude(x, y, SortByName(x, y, SortByReputation(x, y, SortByGenre(x, y, SortByLevel(x, y, SortByTimes(x, y, 0))))));
    }
    
    /// <summary>
    /// Default baton order: name ascending, stars descending, option count descending, level
    /// descending, newest first.
    /// </summary>
    private int GeneralRules(Baton x, Baton y)
    {
        return SortByName(x, y, SortByReputation(x, y, SortByOption(x, y, SortByLevel(x, y, SortByTimes(x, y, 0)))));
    }
    
    /// <summary>
    /// Default phantom key order: EnemyUid ascending, level descending, newest first.
    /// </summary>
    private int GeneralRules(PhantomKey x, PhantomKey y)
    {
        return SortById(x, y, SortByLevel(x, y, SortByTimes(x, y, 0)));
    }
    
    /// <summary>
    /// Default friend order: username ascending, then player level descending.
    /// </summary>
    private int GeneralRules(FriendData x, FriendData y)
    {
        return SortByName(x, y, SortByLevelPlayer(x, y, 0));
    }
    
    /// <summary>
    /// Same keys as the character GeneralRules with genre moved to the front.
    /// </summary>
    private int GenreRule(Character x, Character y)
    {
        return SortByGenre(x, y, SortByAptitude(x, y, SortByName(x, y, SortByReputation(x, y, SortByLevel(x, y, SortByTimes(x, y, 0))))));
    }
    
    /// <summary>
    /// Same keys as the character GeneralRules with stars moved to the front.
    /// </summary>
    private int ReputationRule(Character x, Character y)
    {
        return SortByReputation(x, y, SortByAptitude(x, y, SortByName(x, y, SortByGenre(x, y, SortByLevel(x, y, SortByTimes(x, y, 0))))));
    }
    
    private int ReputationRule(Baton x, Baton y)
    {
        return SortByReputation(x, y, SortByName(x, y, SortByOption(x, y, SortByLevel(x, y, SortByTimes(x, y, 0)))));
    }
    
    /// <summary>
    /// Option count first, then stars, name, level and creation date.
    /// </summary>
    private int OptionRule(Baton x, Baton y)
    {
        return SortByOption(x, y, SortByReputation(x, y, SortByName(x, y, SortByLevel(x, y, SortByTimes(x, y, 0)))));
    }
    
    /// <summary>
    /// Level first, then instrument type, name, stars, genre and creation date.
    /// </summary>
    private int LevelRule(Character x, Character y)
    {
        return SortByLevel(x, y, SortByAptitude(x, y, SortByName(x, y, SortByReputation(x, y, SortByGenre(x, y, SortByTimes(x, y, 0))))));
    }
    
    private int LevelRule(Baton x, Baton y)
    {
        return SortByLevel(x, y, SortByReputation(x, y, SortByName(x, y, SortByOption(x, y, SortByTimes(x, y, 0)))));
    }
    
    private int LevelRule(PhantomKey x, PhantomKey y)
    {
        // Level first, then EnemyUid, durability descending and creation date.
        return SortByLevel(x, y, SortById(x, y, SortBySoul(x, y, SortByTimes(x, y, 0))));
    }
    
    /// <summary>
    /// Puts the character returned by DataManager's GetSharedCharacter ahead of all others; two
    /// characters that are both or neither that one fall through to _next.
    /// </summary>
    private int SortByFeat(Character x, Character y, int _next = 0)
    {
        // Fetched on every comparison, so the key follows whatever shared character DataManager
        // reports at sort time.
        Character character = DynamicSingleton<DataManager>.Instance.GetSharedCharacter();
        
        bool x_feat = x.Equals(character);
        bool y_feat = y.Equals(character);
        
        // bool.CompareTo orders false before true, so comparing y to x puts true first: if only x
        // matches, false.CompareTo(true) is -1 and x sorts earlier. The same reversed pattern is
        // used by every boolean key in this class except SortByFriended.
        int result_feat = y_feat.CompareTo(x_feat);
             
        if(result_feat != 0)
        {
            return result_feat;
        }
        
        return _next;
    }
    
    /// <summary>
    /// Ranks characters whose Decks contain the selected deck number ahead of those that don't; the
    /// key is membership only, not position within the deck.
    /// </summary>
    private int SortByDeckName(int _deck, Character x, Character y, int _next = 0)
    {
        
        bool x_deck = x.Decks.Contains(_deck);
        bool y_deck = y.Decks.Contains(_deck);
        
        int result_deck = y_deck.CompareTo(x_deck);
             
        if(result_deck != 0)
        {
            return result_deck;
        }
        
        return _next;
    }
    
    /// <summary>
    /// Baton version of the selected-deck key, reading Decks the same way.
    /// </summary>
    private int SortByDeckName(int _deck, Baton x, Baton y, int _next = 0)
    {
        
        bool x_deck = x.Decks.Contains(_deck);
        bool y_deck = y.Decks.Contains(_deck);
        
        int result_deck = y_deck.CompareTo(x_deck);
             
        if(result_deck != 0)
        {
            return result_deck;
        }
        
        return _next;
    }
    
    /// <summary>
    /// Phantom key version of the selected-deck key.
    /// </summary>
    private int SortByDeckName(int _deck, PhantomKey x, PhantomKey y, int _next = 0)
    {
        
        bool x_deck = x.Decks.Contains(_deck);
        bool y_deck = y.Decks.Contains(_deck);
        
        int result_deck = y_deck.CompareTo(x_deck);
             
        if(result_deck != 0)
        {
            return result_deck;
        }
        
        return _next;
    }
    
    /// <summary>
    /// Without a selected deck, characters placed in any deck come first; for characters this reads
    /// DeckPositions, while batons and phantom keys read Decks.
    /// </summary>
    private int SortByDeck(Character x, Character y, int _next = 0)
    {
        bool x_deck = x.DeckPositions.Count > 0;
        bool y_deck = y.DeckPositions.Count > 0;
        
        int result_deck = y_deck.CompareTo(x_deck);
             
        if(result_deck != 0)
        {
            return result_deck;
        }
        
        return _next;
    }

    /// <summary>
    /// Batons assigned to at least one deck come first.
    /// </summary>
    private int SortByDeck(Baton x, Baton y, int _next = 0)
    {
        bool x_deck = x.Decks.Count > 0;
        bool y_deck = y.Decks.Count > 0;
        
        int result_deck = y_deck.CompareTo(x_deck);
             
        if(result_deck != 0)
        {
            return result_deck;
        }
        
        return _next;
    }
    
    /// <summary>
    /// Phantom keys assigned to at least one deck come first.
    /// </summary>
    private int SortByDeck(PhantomKey x, PhantomKey y, int _next = 0)
    {
        bool x_deck = x.Decks.Count > 0;
        bool y_deck = y.Decks.Count > 0;
        
        int result_deck = y_deck.CompareTo(x_deck);
             
        if(result_deck != 0)
        {
            return result_deck;
        }
        
        return _next;
    }

    /// <summary>
    /// Entries with IsNew true sort ahead of the rest, using the same reversed boolean comparison
    /// as the other flag keys.
    /// </summary>
    private int SortByNew(Character x, Character y, int _next = 0)
    {
        int result_isNew = y.IsNew.CompareTo(x.IsNew);
        
        if(result_isNew != 0)
        {
            return result_isNew;
        }
        
        return _next;
    }
    
    private int SortByNew(Baton x, Baton y, int _next = 0)
    {
        int result_isNew = y.IsNew.CompareTo(x.IsNew);
        
        if(result_isNew != 0)
        {
            return result_isNew;
        }
        
        return _next;
    }
    
    private int SortByNew(PhantomKey x, PhantomKey y, int _next = 0)
    {
        int result_isNew = y.IsNew.CompareTo(x.IsNew);
        
        if(result_isNew != 0)
        {
            return result_isNew;
        }
        
        return _next;
    }


    /// <summary>
    /// Ascending name order through string.CompareTo, which is culture-sensitive; x.Name must not
    /// be null, while a null y.Name makes x sort after it.
    /// </summary>
    private int SortByName(Character x, Character y, int _next = 0)
    {
        int result_name = x.Name.CompareTo(y.Name);
        
        if(result_name != 0)
        {
            return result_name;
        }
        
        return _next;
    }
    
    private int SortByName(Baton x, Baton y, int _next = 0)
    {
        int result_name = x.Name.CompareTo(y.Name);
        
        if(result_name != 0)
        {
            return result_name;
        }
        
        return _next;
    }
    
    private int SortByName(PhantomKey x, PhantomKey y, int _next = 0)
    {
        int result_name = x.Name.CompareTo(y.Name);
        
        if(result_name != 0)
        {
            return result_name;
        }
        
        return _next;
    }
    
    /// <summary>
    /// Ascending order of EnemyUid through its CompareTo, used as the identity key for phantom
    /// keys.
    /// </summary>
    private int SortById(PhantomKey x, PhantomKey y, int _next = 0)
    {
        int result_name = x.EnemyUid.CompareTo(y.EnemyUid);
        
        if(result_name != 0)
        {
            return result_name;
        }
        
        return _next;
    }
    
    /// <summary>
    /// Ascending username order; x.username must not be null for the call to succeed.
    /// </summary>
    private int SortByName(FriendData x, FriendData y, int _next = 0)
    {
        int result_name = x.username.CompareTo(y.username);
        
        if(result_name != 0)
        {
            return result_name;
        }
        
        return _next;
    }

    /// <summary>
    /// Reversed comparison gives newest CreatedDate first: if y is older, y.CompareTo(x) is
    /// negative and x stays ahead.
    /// </summary>
    private int SortByTimes(Character x, Character y, int _next = 0)
    {
        int result_time = y.CreatedDate.CompareTo(x.CreatedDate);
        
        if(result_time != 0)
        {
            return result_time;
        }
        
        return _next;
    }
    
    private int SortByTimes(Baton x, Baton y, int _next = 0)
    {
        int result_time = y.CreatedDate.CompareTo(x.CreatedDate);
        
        if(result_time != 0)
        {
            return result_time;
        }
        
        return _next;
    }
    
    private int SortByTimes(PhantomKey x, PhantomKey y, int _next = 0)
    {
        int result_time = y.CreatedDate.CompareTo(x.CreatedDate);
        
        if(result_time != 0)
        {
            return result_time;
        }
        
        return _next;
    }

    /// <summary>
    /// Bookmarked characters first.
    /// </summary>
    private int SortByBookmark(Character x, Character y, int _next = 0)
    {
        int result_bookmark = y.IsBookmark.CompareTo(x.IsBookmark);
        
        if(result_bookmark != 0)
        {
            return result_bookmark;
        }
        
        return _next;
    }
    
    private int SortByBookmark(Baton x, Baton y, int _next = 0)
    {
        int result_bookmark = y.IsBookmark.CompareTo(x.IsBookmark);
        
        if(result_bookmark != 0)
        {
            return result_bookmark;
        }
        
        return _next;
    }

    private int SortByBookmark(PhantomKey x, PhantomKey y, int _next = 0)
    {
        int result_bookmark = y.IsBookmark.CompareTo(x.IsBookmark);
        
        if(result_bookmark != 0)
        {
            return result_bookmark;
        }
        
        return _next;
    }
    
    /// <summary>
    /// Ranks by instrument type in a fixed order rather than by enum value. Equal types fall
    /// through to _next. Different types are ranked Mystery, String, Percussion, Wind, Keyboard by
    /// testing each in turn; if neither type is one of those five the method returns 0, not _next.
    /// </summary>
    private int SortByAptitude(Character x, Character y, int _next = 0)
    {
        int result_aptitude = y.MusicianType.CompareTo(x.MusicianType);
        
        if(result_aptitude != 0)
        {
            // Example: x is Mystery and y is String gives false.CompareTo(true) = -1, so x goes
            // first; if neither is Mystery the next instrument is tested.
            result_aptitude = (y.MusicianType == MusicalInstrument.Mystery).CompareTo(x.MusicianType == MusicalInstrument.Mystery);
            
            if(result_aptitude != 0)
            {
                return result_aptitude;
            }
            
            result_aptitude = (y.MusicianType == MusicalInstrument.String).CompareTo(x.MusicianType == MusicalInstrument.String);
            
            if(result_aptitude != 0)
            {
                return result_aptitude;
            }
            
            result_aptitude = (y.MusicianType == MusicalInstrument.Percussion).CompareTo(x.MusicianType == MusicalInstrument.Percussion);
            
            if(result_aptitude != 0)
            {
                return result_aptitude;
            }
            
            result_aptitude = (y.MusicianType == MusicalInstrument.Wind).CompareTo(x.MusicianType == MusicalInstrument.Wind);
            
            if(result_aptitude != 0)
            {
                return result_aptitude;
            }
            
            result_aptitude = (y.MusicianType == MusicalInstrument.Keyboard).CompareTo(x.MusicianType == MusicalInstrument.Keyboard);
            
            if(result_aptitude != 0)
            {
                return result_aptitude;
            }
            
            // Reached only when both types differ yet neither matches the five listed instruments;
            // the pair then compares equal and the remaining keys in the chain are not consulted.
            return 0;
        }
        
        return _next;
    }
    
    /// <summary>
    /// Ranks genres Rock, Country, Classic, Jazz by testing each in turn; equal genres fall through
    /// to _next, and two different genres outside these four compare as equal with 0.
    /// </summary>
    private int SortByGenre(Character x, Character y, int _next = 0)
    {
        int result_genre = y.Genre.CompareTo(x.Genre);
        
        if(result_genre != 0)
        {
            result_genre = (y.Genre == Genre.Rock).CompareTo(x.Genre == Genre.Rock);
            if(result_genre != 0)
            {
                return result_genre;
            }
            
            result_genre = (y.Genre == Genre.Country).CompareTo(x.Genre == Genre.Country);
            if(result_genre != 0)
            {
                return result_genre;
            }
            
            result_genre = (y.Genre == Genre.Classic).CompareTo(x.Genre == Genre.Classic);
            if(result_genre != 0)
            {
                return result_genre;
            }
            
            result_genre = (y.Genre == Genre.Jazz).CompareTo(x.Genre == Genre.Jazz);
            if(result_genre != 0)
            {
                return result_genre;
            }
            
            return 0;
        }
        
        return _next;
    }

    /// <summary>
    /// Higher Star value first.
    /// </summary>
    private int SortByReputation(Character x, Character y, int _next = 0)
    {
        int result_star = y.Star.CompareTo(x.Star);
        
        if(result_star != 0)
        {
            return result_star;
        }
        
        return _next;
    }
    
    /// <summary>
    /// Higher Stars value first.
    /// </summary>
    private int SortByReputation(Baton x, Baton y, int _next = 0)
    {
        int result_star = y.Stars.CompareTo(x.Stars);
        
        if(result_star != 0)
        {
            return result_star;
        }
        
        return _next;
    }
    
    private int SortByHp(Character x, Character y, int _next = 0)
    {
        int result_hp = y.Hp.CompareTo(x.Hp);
        
        if(result_hp != 0)
        {
            return result_hp;
        }
        
        return _next;
    }
    
    /// <summary>
    /// Compares total HP including the extra value, highest first: Hp 100 plus ExtraHp 20 gives
    /// 120, which ranks above 110 plus 0.
    /// </summary>
    private int SortByHp(Baton x, Baton y, int _next = 0)
    {
        int x_hp = x.Hp + x.ExtraHp;
        int y_hp = y.Hp + y.ExtraHp;
        
        int result_hp =  y_hp.CompareTo(x_hp);
        
        if(result_hp != 0)
        {
            return result_hp;
        }
        
        return _next;
    }
    
    private int SortByRec(Character x, Character y, int _next = 0)
    {
        int result_rec = y.Rec.CompareTo(x.Rec);

        if(result_rec != 0)
        {
            return result_rec;
        }
        
        return _next;
    }
    
    /// <summary>
    /// Compares Rec plus ExtraRec, highest first.
    /// </summary>
    private int SortByRec(Baton x, Baton y, int _next = 0)
    {
        int x_rec = x.Rec + x.ExtraRec;
        int y_rec = y.Rec + y.ExtraRec;
        
        int result_rec =  y_rec.CompareTo(x_rec);

        if(result_rec != 0)
        {
            return result_rec;
        }
        
        return _next;
    }
    
    private int SortByAtk(Character x, Character y, int _next = 0)
    {
        int result_atk = y.Atk.CompareTo(x.Atk);
        
        
        if(result_atk != 0)
        {
            return result_atk;
        }
        
        return _next;
    }
    
    /// <summary>
    /// Compares Atk plus ExtraAtk, highest first.
    /// </summary>
    private int SortByAtk(Baton x, Baton y, int _next = 0)
    {
        int x_atk = x.Atk + x.ExtraAtk;
        int y_atk = y.Atk + y.ExtraAtk;
        
        int result_atk =  y_atk.CompareTo(x_atk);
        
        if(result_atk != 0)
        {
            return result_atk;
        }
        
        return _next;
    }
    
    /// <summary>
    /// Rounds the critical rate to hundredths before comparing, so tiny float differences tie:
    /// 0.123 and 0.118 both become 12 and fall through to _next, while 0.128 becomes 13 and ranks
    /// first.
    /// </summary>
    private int SortByCri(Character x, Character y, int _next = 0)
    {
        float cri_x = Mathf.Round(x.Critical * 100.0f);
        float cri_y = Mathf.Round(y.Critical * 100.0f);
        
        int result_cri = cri_y.CompareTo(cri_x);
        
        if(result_cri != 0)
        {
            return result_cri;
        }
        
        return _next;
    }

    /// <summary>
    /// Same rounding as the character version, applied to Critical plus ExtraCritical; highest
    /// first.
    /// </summary>
    private int SortByCri(Baton x, Baton y, int _next = 0)
    {
        float x_cri = Mathf.Round((x.Critical + x.ExtraCritical) * 100.0f);
        float y_cri = Mathf.Round((y.Critical + y.ExtraCritical) * 100.0f);
        
        int result_cri =  y_cri.CompareTo(x_cri);
        
        if(result_cri != 0)
        {
            return result_cri;
        }
        
        return _next;
    }

    /// <summary>
    /// Ranks characters whose evolution the player can currently afford ahead of those they can't.
    /// It runs inside the sort comparison, so repository and inventory lookups repeat for every
    /// pair the sort compares.
    /// </summary>
    private int SortByEvolution(Character x, Character y, int _next = 0)
    {   

        if(evoItem == null)
        {
            evoItem = EvolutionItemRepositoryFactory.Get();
        }

        // Item groups required to evolve each character, looked up by its Details.
        System.Collections.Generic.List<ItemGroup> xEvolveItems = evoItem.FindByCharacterDetails(x.Details);
        System.Collections.Generic.List<ItemGroup> yEvolveItems = evoItem.FindByCharacterDetails(y.Details);

        bool canXEvolve = CheckEvolutionItems(xEvolveItems,x);
        bool canYEvolve = CheckEvolutionItems(yEvolveItems,y);

        int result_evo =  canYEvolve.CompareTo(canXEvolve);
      
        if(result_evo != 0)
        {
            return result_evo;
        }
        
        return _next;
    }

    //Check if coin amount and items are available
    private bool CheckEvolutionItems(System.Collections.Generic.List<ItemGroup> _items ,Character _character)
    {   
        // Inventory is fetched once from InventoryFactory and kept for later checks.
        if(inventory == null)
        {
            inventory = InventoryFactory.Instance.Get();
        }

        // Coin check comes first and returns false immediately, so item groups are only examined
        // when the player has at least evolvePrice coins.
        int neededCoins = _character.Details.evolvePrice;
        int currentCoins = Player.Instance.Coins;
      
        if(currentCoins < neededCoins)
        {   
            return false;
        }
        
        // Every required item group must be covered: one group whose owned number is below the
        // required number makes the whole check false; an empty list passes once the coin check
        // has.
        foreach(ItemGroup itemGroup in _items)
        {   
            ItemGroup foundItem = inventory.GetByItemDetails(itemGroup.itemDetails);
            
            // The found group's number is read directly, so GetByItemDetails is expected to return
            // a group even for items the player holds none of.
            if(foundItem.number < itemGroup.number)
            {   
                return false;
            }
        }
        
        return true;
    }
    
    /// <summary>
    /// Counts options, adding one when a fixed option is present, highest first: 2 options plus a
    /// fixed one gives 3 and ties with 3 options without one, falling through to _next.
    /// </summary>
    private int SortByOption(Baton x, Baton y, int _next = 0)
    {
        int x_option = x.HasFixedOption ? x.Options.Length + 1 : x.Options.Length;
        int y_option = y.HasFixedOption ? y.Options.Length + 1 : y.Options.Length;
        
        int result_option = y_option.CompareTo(x_option);
        
        if(result_option != 0)
        {
            return result_option;
        }
        
        return _next;
    }
    
    /// <summary>
    /// Higher level first.
    /// </summary>
    private int SortByLevel(Character x, Character y, int _next = 0)
    {
        int result_level = y.Level.CompareTo(x.Level);
        
        if(result_level != 0)
        {
            return result_level;
        }
        
        return _next;
    }
    
    private int SortByLevel(Baton x, Baton y, int _next = 0)
    {
        int result_level = y.Level.CompareTo(x.Level);
        
        if(result_level != 0)
        {
            return result_level;
        }
        
        return _next;
    }
    
    private int SortByLevel(PhantomKey x, PhantomKey y, int _next = 0)
    {
        int result_level = y.Level.CompareTo(x.Level);
        
        if(result_level != 0)
        {
            return result_level;
        }
        
        return _next;
    }
    
    /// <summary>
    /// Higher Durability first.
    /// </summary>
    private int SortBySoul(PhantomKey x, PhantomKey y, int _next = 0)
    {
        int result_soul = y.Durability.CompareTo(x.Durability);
        
        if(result_soul != 0)
        {
            return result_soul;
        }
        
        return _next;
    }
    /// <summary>
    /// Descending username order, the reverse of SortByName(FriendData); this overload has no
    /// default for _next.
    /// </summary>
    private int SortByFacebook(FriendData x, FriendData y, int _next)
    {
        int result = y.username.CompareTo(x.username);
        
        if(result != 0)
        {
            return result;
        }
        return _next;
    }
    
    /// <summary>
    /// Higher player level first.
    /// </summary>
    private int SortByLevelPlayer(FriendData x, FriendData y, int _next = 0)
    {
        int result_levelPlayer = y.level.CompareTo(x.level);
        
        if(result_levelPlayer != 0)
        {
            return result_levelPlayer;
        }
        
        return _next;
    }
    
    /// <summary>
    /// Parses uid as an integer so ordering is numeric, ascending: "9" sorts before "10", unlike a
    /// string comparison. int.Parse throws FormatException for a uid that isn't a plain integer, so
    /// every uid in the list must parse.
    /// </summary>
    private int SortByFirst(Character x, Character y, int _next = 0)
    {
        int result = int.Parse(x.Details.uid).CompareTo(int.Parse(y.Details.uid));
        
        if(result != 0)
        {
            return result;
        }
        
        return _next;
    }
    
    /// <summary>
    /// Phantom key version of the numeric ascending uid order, with the same parsing requirement.
    /// </summary>
    private int SortByFirst(PhantomKey x, PhantomKey y, int _next = 0)
    {
        int result = int.Parse(x.Details.uid).CompareTo(int.Parse(y.Details.uid));
        
        if(result != 0)
        {
            return result;
        }
        
        return _next;
    }
    
    /// <summary>
    /// Numeric uid order, descending; arguments are swapped relative to SortByFirst.
    /// </summary>
    private int SortByLast(Character x, Character y, int _next = 0)
    {
        int result = int.Parse(y.Details.uid).CompareTo(int.Parse(x.Details.uid));
        
        if(result != 0)
        {
            return result;
        }
        
        return _next;
    }
    
    /// <summary>
    /// Phantom key version of the descending uid order.
    /// </summary>
    private int SortByLast(PhantomKey x, PhantomKey y, int _next = 0)
    {
        int result = int.Parse(y.Details.uid).CompareTo(int.Parse(x.Details.uid));
        
        if(result != 0)
        {
            return result;
        }
        
        return _next;
    }
    
    /// <summary>
    /// Unlike the other boolean keys this compares x to y, so entries with isFriend false come
    /// before those with isFriend true.
    /// </summary>
    private int SortByFriended(FriendData x, FriendData y, int _next = 0)
    {
        int result = x.isFriend.CompareTo(y.isFriend);
        
        if(result != 0)
        {
            return result;
        }
        
        return _next;
    }
}
