using UnityEngine;
using System;

/// <summary>
/// This Function use for addition functions
/// </summary>
public class FunctionBeta : MonoBehaviour
{
    #region For Singleton
    /// <summary>
    /// Instance is private here, so the singleton is built only if code inside this class uses it;
    /// the public helpers below are static and need no instance.
    /// </summary>
    private static FunctionBeta instance = null;
    private static FunctionBeta Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject go = new GameObject("GUI_Function");
                instance = go.AddComponent<FunctionBeta>();
            }
            return instance;
        }
    }
    
    private void OnDestroy()
    {
        instance = null;
    }
    #endregion
    
    #region Static function
    /*====== SORT AND FILTER FUNCTIONS ======*/
    /// <summary>
    /// Gets the type of the sort filter using player pref.
    /// Value is defines on GUISortFilterTypes.
    /// </summary>
    /// <returns>
    /// The sort filter type.
    /// </returns>
    /// <param name='_key'>
    /// _key is key for find playerpref data.
    /// </param>
    public static GUISortFilterTypes GetSortFilterType (string _key)
    {
        // Sort is the fallback when the key is missing or its stored text is not an enum name.
        GUISortFilterTypes getType = GUISortFilterTypes.Sort;
        if (PlayerPrefs.HasKey(_key))
        {
            // HasKey was already checked, so the default argument applies only if the key holds a
            // non-string value.
            string value = PlayerPrefs.GetString(_key, getType.ToString());
            // IsDefined compares names exactly, so a value stored with different case, or a
            // combined flags string, falls back to Sort.
            if (Enum.IsDefined(typeof(GUISortFilterTypes), value))
            {
                getType = (GUISortFilterTypes)Enum.Parse(typeof(GUISortFilterTypes), value);
            }
            else
            {
                Debug.Log("SortFilterTypes player pref key: " + _key + " :is not defined!!");
            }
        }
        else
        {
            Debug.Log("SortFilterTypes player pref key: " + _key + " :not found then set playerpref new by key!!");
            // A missing key is written with the fallback so later reads find it; this writes to
            // PlayerPrefs as a side effect of reading.
            PlayerPrefs.SetString(_key, getType.ToString());
        }
        return getType;
    }
    
    
    /// <summary>
    /// Gets the type of the sort filter using player pref.
    /// Value is defines on GUISortFilterTypes if value is None 
    /// then get value from defaultType.
    /// </summary>
    /// <returns>
    /// The sort filter type.
    /// </returns>
    /// <param name='_key'>
    /// _key is key for find playerpref data.
    /// </param>
    /// <param name='defaultType'>
    /// defaultType is the value that used when value is None.
    /// </param>
    public static GUISortFilterTypes GetSortFilterType (string _key, GUISortFilterTypes defaultType)
    {
        // A missing key is stored with defaultType first, so the single-argument overload reads it
        // back instead of falling back to Sort; None can only come from a saved value.
        if (!PlayerPrefs.HasKey(_key)) PlayerPrefs.SetString(_key, defaultType.ToString());
        GUISortFilterTypes getType = GetSortFilterType(_key);
        
        if (getType == GUISortFilterTypes.None)
        {
            getType = defaultType;
        }
        
        return getType;
    }
    
    /// <summary>
    /// Gets the type of the musical Instrument using player pref.
    /// </summary>
    /// <returns>
    /// The MusicalInstrument type.
    /// </returns>
    /// <param name='_key'>
    /// _key is key for find playerpref data.
    /// </param>
    public static MusicalInstrument GetMusicianTypeFlags (string _key)
    {
        // Default is all five instruments combined as flags, meaning no instrument is filtered
        // out.
        MusicalInstrument getType = MusicalInstrument.String | MusicalInstrument.Keyboard | MusicalInstrument.Wind | MusicalInstrument.Percussion | MusicalInstrument.Mystery;
        
        if (PlayerPrefs.HasKey(_key))
        {
            // Stored as the enum's ToString text, e.g. "String, Keyboard" for a combination;
            // Enum.Parse accepts that comma list back.
            string value = PlayerPrefs.GetString(_key, getType.ToString());
            if (!string.IsNullOrEmpty(value))
            {
                // Enum.Parse throws on text that is not an instrument name or number, and this
                // path has no IsDefined check.
                getType = (MusicalInstrument)Enum.Parse(typeof(MusicalInstrument), value);
            }
            else
            {
                Debug.Log("MusicalInstrument player pref key: " + _key + " :is not defined!!");
            }
        }
        else
        {
            Debug.Log("MusicalInstrument player pref key: " + _key + " :not found then set playerpref new by key!!");
            PlayerPrefs.SetString(_key, getType.ToString());
        }
        return getType;
    }
    
    /// <summary>
    /// Gets the type of the genre using player pref.
    /// Value is defines on Genre.
    /// </summary>
    /// <returns>
    /// The Genre type.
    /// </returns>
    /// <param name='_key'>
    /// _key is key for find playerpref data.
    /// </param>
    public static Genre GetGenreFlags (string _key)
    {
        // Default is all four genres combined, meaning no genre is filtered out.
        Genre getType = Genre.Rock | Genre.Jazz | Genre.Classic | Genre.Country;
        
        if (PlayerPrefs.HasKey(_key))
        {
            // Genre is read as an int but written below as a string, so the first read after
            // writing a missing key finds a string and returns the default int.
            int intValue = PlayerPrefs.GetInt(_key, (int)getType);
            // The int's decimal text is never empty, so the else branch cannot run; Enum.Parse
            // accepts the number even if it names no single member.
            string value = intValue.ToString();
            if (!string.IsNullOrEmpty(value))
            {
                getType = (Genre)Enum.Parse(typeof(Genre), value);
            }
            else
            {
                Debug.Log("Genre player pref key: " + _key + " :is not defined!!");
            }
        }
        else
        {
            Debug.Log("Genre player pref key: " + _key + " :not found then set playerpref new by key!!");
            PlayerPrefs.SetString(_key, getType.ToString());
        }
        return getType;
    }
    
    /// <summary>
    /// Gets the enum at value index, this use for Enum int
    /// </summary>
    /// <returns>
    /// The enum.
    /// </returns>
    /// <param name='value'>
    /// Value.
    /// </param>
    public static T getEnum<T> (int value)
    {
        // Parsing the number's text yields the member with that value; numbers with no member
        // still parse to an unnamed value rather than throwing.
        string name = value.ToString();
        return (T) Enum.Parse(typeof(T), name);
    }

    /// <summary>
    /// Gets the value of the enum.
    /// </summary>
    /// <returns>
    /// The enum value.
    /// </returns>
    /// <param name='types'>
    /// Types.
    /// </param>
    public static int getEnumValue (object types)
    {
        // Unboxing cast: throws InvalidCastException unless the boxed value is an int or an enum
        // whose underlying type is int.
        return (int) types;
    }
    
    /// <summary>
    /// Creates the prefab. (If using PopUp Panel or other useing current Active scene.)
    /// Add the prefab child to the target prefab if use this function.
    /// </summary>
    /// <returns>
    /// The prefab. if return null this prefab is not find. or field is not activate.
    /// </returns>
    /// <param name='goPrefab'>
    /// _prefab.
    /// </param>
    /// <param name='currentGameObject'>
    /// _current.
    /// </param>
    public static T CreatePrefab<T>(GameObject goPrefab, GameObject currentGameObject) where T : Component
    {
        // Parents the new object under the NGUI root of currentGameObject so it renders in the
        // same UI hierarchy.
        GameObject _root = NGUITools.GetRoot(currentGameObject);
        return CreatePrefab<T>(goPrefab, _root.transform);
    }

    /// <summary>
    /// Creates the prefab. (If using PopUp Panel or other current Active scene)
    /// Add the prefab child to the target prefab if use this function.
    /// </summary>
    /// <returns>
    /// The prefab. if return null this prefab is not find. or field is not activate.
    /// </returns>
    /// <param name='_goPrefab'>
    /// _prefab.
    /// </param>
    /// <param name='_parentTarget'>
    /// _parent.
    /// </param>
    public static T CreatePrefab<T>(GameObject _goPrefab, Transform _parentTarget) where T : Component
    {
        // NGUITools.AddChild instantiates the prefab under the parent and puts it on the parent's
        // layer; GetComponent returns null if T is absent.
        GameObject go = NGUITools.AddChild(_parentTarget.gameObject, _goPrefab);
        return go.GetComponent<T>();
    }
    
    /// <summary>
    /// Sets the layer recursively.
    /// </summary>
    /// <param name='go'>
    /// gameObject.
    /// </param>
    /// <param name='layerName'>
    /// _layer.
    /// </param>
    public static void SetLayerRecursively(GameObject go, string layerName) 
    {
        // Null children are skipped, so a null start object does nothing.
        if (go == null) return;
        // NameToLayer returns -1 for an unknown name, and assigning -1 to layer is rejected by
        // Unity.
        go.layer = LayerMask.NameToLayer(layerName);
        foreach (Transform child in go.transform) 
        {
            SetLayerRecursively(child.gameObject, layerName);
        }
    }
    
    /// <summary>
    /// Drops the color recursively.
    /// </summary>
    /// <param name='_go'>
    /// gameObject.
    /// </param>
    /// <param name='_color'>
    /// _color.
    /// </param>
    public static void DropColorRecursively(GameObject _go, Color _color, bool _isAll = true)
    {
        if (_go == null) return;
        
        // Only UISprite is tinted; other widget types such as UI2DSprite keep their colour.
        UISprite uiSprite = _go.GetComponent<UISprite>();
        if (uiSprite != null)
        {
            uiSprite.color = _color;
        }
        
        // With _isAll false, labels keep their colour and only sprites are tinted.
        if (_isAll)
        {
            UILabel iLabel = _go.GetComponent<UILabel>();
            if (iLabel != null)
            {
                iLabel.color = _color;
            }
        }
        
        foreach (Transform child in _go.transform) 
        {
            DropColorRecursively(child.gameObject, _color, _isAll);
        }
    }
    
    /// <summary>
    /// Randoms from array.
    /// </summary>
    /// <returns>
    /// index.
    /// </returns>
    /// <param name='_array'>
    /// _array.
    /// </param>
    public static int RandomFromArray(System.Array _array)
    {
        // Upper bound is exclusive, so the result is a valid index 0 to Length-1; an empty array
        // gives 0, which is not a valid index.
        int _random = NGUITools.RandomRange(0, _array.Length);
        return _random;
    }
    
    /// <summary>
    /// Replaces the under line.
    /// </summary>
    /// <returns>
    /// The under line.
    /// </returns>
    /// <param name='_input'>
    /// _input.
    /// </param>
    public static string ReplaceUnderLine(string _input)
    {
        string search = "_";
        string replace = " ";
        // Replaces every underscore, e.g. "Grand_Piano_X" becomes "Grand Piano X".
        return _input.Replace(search, replace);
    }
    
    /// <summary>
    /// Genre weakpoint multiple x * y
    /// </summary>
    /// <returns>
    /// The weakpoint.
    /// </returns>
    /// <param name='x'>
    /// X. X is self porperty
    /// </param>
    /// <param name='y'>
    /// Y. Y is musician in deck
    /// </param>
    /// <exception cref='System.ArgumentOutOfRangeException'>
    /// Is thrown when an argument passed to a method is invalid because it is outside
    ///  the allowable range of values as specified by the method.
    /// </exception>
    public static float GenreWeakpoint (Genre x, Genre y)
    {
        // Returns a multiplier for the x against y matchup: 1.5 when weak, 0.5 when strong, 0 when
        // neither.
        float bonus = 0.0f;
        float weak  = 1.5f;
        float strong = 0.5f;
        
        // Only exact single genres match a case; combined flag values reach default and throw.
        switch(x)
        { 
            // Matchups form a cycle: Rock beats Jazz, Jazz beats Classic, Classic beats Country,
            // Country beats Rock, each returning 0.5 in that direction and 1.5 in the reverse.
            case Genre.None:
                bonus = 0f;
                break;
            
            case Genre.Rock:
                if (y == Genre.Country)
                {
                    bonus = weak;
                }
                else if (y == Genre.Jazz)
                {
                    bonus = strong;       
                }
                else
                {
                    // Same genre or an unrelated pair returns 0, not 1, so callers treating this
                    // as a multiplier get zero.
                    bonus = 0f;   
                }
                break;
            
            case Genre.Jazz:
                if (y == Genre.Rock)
                {
                    bonus = weak;
                }
                else if (y == Genre.Classic)
                {
                    bonus = strong;           
                }
                else
                {
                    bonus = 0f;
                }
                break;
            
            case Genre.Classic:
                if (y == Genre.Jazz)
                {
                    bonus= weak;
                }
                else if (y == Genre.Country)
                {
                    bonus = strong;       
                }
                else
                {
                    bonus = 0f;
                }
                break;
            
            case Genre.Country:
                if (y == Genre.Classic)
                {
                    bonus= weak;
                }
                else if (y == Genre.Rock)
                {
                    bonus = strong;       
                }
                else
                {
                    bonus = 0f;
                }
                break;
            
            default:
                throw new ArgumentOutOfRangeException();
        }
        
        return bonus;
    }
    #endregion
}
