using UnityEngine;

/// <summary>
/// Lazily created singleton holding PlayerPrefs key names; changing a string orphans values already
/// saved under the old key.
/// </summary>
public class GUIPlayerPrefKey : MonoBehaviour
{
    
    #region : Singleton
    private static GUIPlayerPrefKey instance = null;
    public static GUIPlayerPrefKey Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject go = new GameObject("GUIPlayerPrefKey");
                instance = go.AddComponent<GUIPlayerPrefKey>();
            }
            return instance;
        }
    }
    
    private void OnDestroy()
    {
        instance = null;
    }
    #endregion

    #region : VER_STORE
    public string Store_Count_Time_Key 
    {
        // Key names are returned as literals, so each getter always yields the same string.
        get { return "store_count_time_key"; }
    }
    #endregion
    
    #region : VER_SIDE_STORY / MAINMAP
    public string Side_Story_Amt_Count_Key 
    {
        get { return "side_story_amt_count_key"; }
    }
    public string Side_Story_Time_Count_Key 
    {
        get { return "side_story_time_count_key"; }
    }
    #endregion

    #region : VER_MEDAL / MAINMAP
    public string Tome_Time_Count_Key 
    {
        get { return "tome_time_count_key"; }
    }
	#endregion
	
	#region : VER_GIFT_BOX / MAINMAP
	public string GiftBox_Item_Count_Key
    {
        get { return "giftbox_item_count_key"; }
    }
	#endregion
	
	/// <summary>
    /// Sort and Filter in To Deck And Inventory
    //  Used In 'VER_MUSICIAN / BATON / PHANTOM KEY'
    /// </summary> 
    /// Deck Musician Key
    public readonly string Musician_Deck_Sort_Key      = "musician_deck_sort_key";
    
    /// Deck Baton Key
    public readonly string Baton_Deck_Sort_Key         = "baton_deck_sort_key";
    
    /// Deck Phantom Key
    public readonly string Phantomkey_Deck_Sort_Key    = "phantomkey_deck_sort_key";
    
    /// Inventory Musician Key
    public readonly string Musician_Inventory_Sort_Key = "musician_inventory_sort_key";
    
    /// Inventory Baton Key
    public readonly string Baton_Inventory_Sort_Key    = "baton_inventory_sort_key";
    
    /// Inventory Phantom Key
    public readonly string Phantomkey_Inventory_Sort_Key = "phantomkey_inventory_sort_key";
    
    /// <summary>
    /// Sort and Filter in Musician and Friends
    /// Used In 'VER_MUSICIAN / FRIENDS'
    /// </summary>
    
    /// Musican Sort Key
    public readonly string Musician_Feat_Sort_Key       = "musician_feat_sort_key";
    
    /// Musican Type Key
    public readonly string Musician_Feat_Type_Key       = "musician_feat_type_key";
    
    /// Musican Attribute Key
    public readonly string Musician_Feat_Genre_Key      = "musician_feat_genre_key";
    
    /// Friends Musican Sort Key
    public readonly string Musician_Friends_Sort_Key    = "musician_friends_sort_key";
    
    /// <summary>
    /// Sort and Filter to MusicianAlbum / ShareMusician
    /// Used In 'VER_COLLECTION / MUSICIAN_ALBUM/ SHARE_MUSICIAN'
    /// </summary>
    
    /// Key
    public readonly string Musician_Share_Sort_Key      = "musician_share_sort_key";
    
    /// <summary>
    /// Sort and Filter to Sacrifice Phantom Key
    /// Used In 'VER_BAND / SACRIFICE'
    /// </summary>
    
    /// Key
    public readonly string Phantomkey_Sacrifice_Sort_Key    = "phantomkey_sacrifice_sort_key";
    
    /// <summary>
    /// Sort and Filter to Hall Of Orc
    /// Used In 'VER_HALL_OF_ORC'
    /// </summary>
    public readonly string Musician_HallOfOrc_Sort_Key      = "musician_halloforc_sort_key";
    /// <summary>
    /// Each screen has its own key, so sort choices are saved per screen and never shared.
    /// </summary>
    public readonly string Phantomkey_HallOfOrc_Sort_Key    = "phantomkey_halloforc_sort_key";
}
