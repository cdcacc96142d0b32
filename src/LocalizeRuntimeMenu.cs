/*
 * Holds the localization keys for runtime menus and popups as serialized string fields on a prefab
 * in Resources. Other code reads a key through Instance and passes it to Localization.Get, as the
 * leaderboard panels do for their retry and reward texts. Instance loads the prefab the first time
 * it is needed and caches the component it reads. OnDestroy clears that cache, and Select returns
 * the prefab asset without touching it.
 */
using UnityEngine;

public class LocalizeRuntimeMenu : MonoBehaviour
{
    /// <summary>
    /// Cache behind Instance. It is null until the first access and again after OnDestroy.
    /// </summary>
    private static LocalizeRuntimeMenu instance = null;
    /// <summary>
    /// A Resources path without file extension, used by both Instance and Select.
    /// </summary>
    const string Path                           = "GUI/Localize Runtime Menu";
    
    /// <summary>
    /// HideInInspector only hides the field in the inspector. Public fields are still serialized,
    /// so the key value comes from the prefab's saved data. This initializer applies only where no
    /// saved value replaces it.
    /// </summary>
    [HideInInspector]
    public string genre_title = "genre_type";
    
    /// <summary>
    /// Each string below holds a key name, not display text. The text itself comes from
    /// Localization.Get at the point of use.
    /// </summary>
    [HideInInspector]
    public string exit_game_head;
    [HideInInspector]        
    public string exit_game_text;
    /// <summary>
    /// Used as the body of the popup the leaderboard panel shows when fetching leaderboard data
    /// fails.
    /// </summary>
    [HideInInspector]        
    public string try_again;
    [HideInInspector]        
    public string extend_slot_confirm_head;
    [HideInInspector]        
    public string extend_slot_confirm_text;
    [HideInInspector]        
    public string ms_not_head;
    [HideInInspector]        
    public string ms_not_text;
    [HideInInspector]        
    public string oz_not_head;
    [HideInInspector]        
    public string oz_not_text;
    [HideInInspector]        
    public string inventory_over_text;
    [HideInInspector]        
    public string blue_stamina_name;
    [HideInInspector]        
    public string yellow_stamina_name;
    [HideInInspector]        
    public string stamina_conf_text;
    [HideInInspector]        
    public string stamina_full_head;
    [HideInInspector]        
    public string stamina_full_text;
    [HideInInspector]        
    public string yellowstamina_full_head;
    [HideInInspector]        
    public string yellowstamina_full_text;
    [HideInInspector]        
    public string attack;
    [HideInInspector]        
    public string quantity_none;
    [HideInInspector]        
    public string quantity_ms;
    [HideInInspector]        
    public string quantity_ms_daily;
    [HideInInspector]        
    public string quantity_oz;
    [HideInInspector]        
    public string quantity_piece;
    [HideInInspector]        
    public string quantity_chip;
    [HideInInspector]        
    public string price_oz;
    [HideInInspector]        
    public string price_ms;
    [HideInInspector]        
    public string price;
    [HideInInspector]        
    public string melodian_stone;
    [HideInInspector]        
    public string coin;
    [HideInInspector]        
    public string chip;
    [HideInInspector]        
    public string blue_stamina;
    [HideInInspector]        
    public string yellow_stamina;
    [HideInInspector]        
    public string for_consume;
    [HideInInspector]        
    public string no_item;
    [HideInInspector]        
    public string no_item_by_sort;
    [HideInInspector]        
    public string no_item_by_evolution;
    [HideInInspector]        
    public string no_friend;
    [HideInInspector]        
    public string no_request;
    [HideInInspector]        
    public string stage_time_out;
    [HideInInspector]        
    public string over_max_stamina_head;
    [HideInInspector]        
    public string over_max_stamina_text;
    [HideInInspector]        
    public string empty_note_slot;
    [HideInInspector]        
    public string locked_musician_note_slot;
    [HideInInspector]        
    public string locked_phantomkey_note_slot;
    [HideInInspector]        
    public string evo_conf_head;
    [HideInInspector]        
    public string evo_conf_text;
    [HideInInspector]        
    public string can_not_evo_head;
    [HideInInspector]        
    public string can_not_evo_lv;
    [HideInInspector]        
    public string can_not_evo_mat;
    [HideInInspector]        
    public string levelup_conf_head;
    [HideInInspector]        
    public string levelup_conf_text;
    [HideInInspector]        
    public string can_not_levelup_head;
    [HideInInspector]        
    public string can_not_levelup_empty_scroll_desc;
    [HideInInspector]        
    public string can_not_levelup_oz_less_desc;
    [HideInInspector]        
    public string levelup_bonus_head;
    [HideInInspector]        
    public string levelup_bonus_desc;
    [HideInInspector]        
    public string consume_conf_head;
    [HideInInspector]        
    public string consume_conf_text;
    [HideInInspector]        
    public string cannot_consume_head;
    [HideInInspector]        
    public string cannot_choose_consume_desc;
    [HideInInspector]        
    public string cannot_inband_consume_desc;
    [HideInInspector]        
    public string cannot_bookmark_consume_desc;
    [HideInInspector]        
    public string accept_all;
    [HideInInspector]        
    public string reject_all;
    [HideInInspector]        
    public string worldboss_reward_head;
    [HideInInspector]        
    public string worldboss_reward_desc;
    [HideInInspector]        
    public string worldboss_not_reward_desc;
    [HideInInspector]        
    public string spending_reward_head;
    [HideInInspector]        
    public string spending_reward_desc;
    [HideInInspector]        
    public string spending_not_reward_desc;
    [HideInInspector]        
    public string combo_reward_head;
    [HideInInspector]        
    public string combo_reward_desc;
    [HideInInspector]        
    public string combo_not_reward_desc;
    [HideInInspector]        
    public string congrate_stage_pass_title;
    [HideInInspector]        
    public string announce_login_daily;
    [HideInInspector]        
    public string announce_chip_daily;
    [HideInInspector]        
    public string announce_feat_daily;
    [HideInInspector]        
    public string announce_request_friend_daily;
    [HideInInspector]        
    public string event_worldboss_name_head;
    [HideInInspector]        
    public string event_winner_prize_rank;
    [HideInInspector]        
    public string sell_musician_conf_head;
    [HideInInspector]        
    public string sell_baton_conf_head;
    [HideInInspector]        
    public string sell_phantonkey_conf_head;
    [HideInInspector]        
    public string sell_conf_desc;
    /// <summary>
    /// The four title keys here are read by the reward popup according to its reward class, then
    /// padded with one space on each side before display.
    /// </summary>
    [HideInInspector]        
    public string special_reward_title;
    [HideInInspector]        
    public string gold_reward_title;
    [HideInInspector]        
    public string silver_reward_title;
    [HideInInspector]        
    public string copper_reward_title;
    /// <summary>
    /// Shown unchanged for the special reward class, without any rank bounds.
    /// </summary>
    [HideInInspector]        
    public string special_reward_desc;
    /// <summary>
    /// Shared by the gold, silver and copper classes. Its localized text must contain {upper} and
    /// {lower}, which the reward popup replaces with the tier's rank bounds.
    /// </summary>
    [HideInInspector]        
    public string rank_reward_desc;
    [HideInInspector]        
    public string league;
    [HideInInspector]        
    public string next;
    [HideInInspector]        
    public string bonus_time;
    [HideInInspector]        
    public string recent_bonus;
    [HideInInspector]        
    public string time_remaining;
    [HideInInspector]        
    public string next_round;
    [HideInInspector]        
    public string day;
    [HideInInspector]        
    public string leaderboard_close_head;
    [HideInInspector]        
    public string leaderboard_close_text;
    [HideInInspector]        
    public string giftbox_accept_all_conf_head;
    [HideInInspector]        
    public string giftbox_accept_all_conf_text;
    [HideInInspector]        
    public string empty_stats_band;
    [HideInInspector]        
    public string sell_items;
    [HideInInspector]        
    public string reset_band;
    [HideInInspector]        
    public string lucky_slot_textbox_conf_text;
    [HideInInspector]        
    public string giftbox_textbox_conf_text;
    [HideInInspector]        
    public string daily_item_textbox_conf_text;
    [HideInInspector]        
    public string lucky_slot_textbox_item_text;
    [HideInInspector]        
    public string purchase_complete_head;
    [HideInInspector]        
    public string purchase_complete_ms_text;     
    [HideInInspector]        
    public string purchase_complete_promo_text;
    [HideInInspector]        
    public string purchase_conf_promo_desc;
    [HideInInspector]        
    public string oz_conf_head;
    [HideInInspector]        
    public string oz_conf_text;
    [HideInInspector]        
    public string insert_chip;
    [HideInInspector]        
    public string chip_no_more_head;
    [HideInInspector]        
    public string chip_no_more_text;
    [HideInInspector]        
    public string not_share_musician_note_slot;
    [HideInInspector]        
    public string friend_not_found_head;
    [HideInInspector]        
    public string friend_not_found_text;
    [HideInInspector]        
    public string add_friend_conf_head;
    [HideInInspector]        
    public string add_friend_conf_text;
    [HideInInspector]        
    public string add_friend_success_head;
    [HideInInspector]        
    public string add_friend_success_text;
    [HideInInspector]        
    public string remove_friend_conf_head;
    [HideInInspector]        
    public string remove_friend_conf_text;
    [HideInInspector]        
    public string remove_friend_success_head;
    [HideInInspector]        
    public string remove_friend_success_text;
    [HideInInspector]        
    public string accept_friend_conf_head;
    [HideInInspector]        
    public string accept_friend_conf_text;
    [HideInInspector]        
    public string accept_friend_success_head;
    [HideInInspector]        
    public string accept_friend_success_text;
    [HideInInspector]        
    public string reject_friend_conf_head;
    [HideInInspector]        
    public string reject_friend_conf_text;
    [HideInInspector]        
    public string reject_friend_success_head;
    [HideInInspector]        
    public string reject_friend_success_text;
    [HideInInspector]        
    public string my_friend_full_head;
    [HideInInspector]        
    public string my_friend_full_add_text;
    [HideInInspector]        
    public string my_friend_full_accept_text;
    [HideInInspector]        
    public string their_friend_full_head;
    [HideInInspector]        
    public string their_friend_full_text;
    [HideInInspector]        
    public string reject_allfriend_conf_head;
    [HideInInspector]        
    public string reject_allfriend_conf_text;
    [HideInInspector]        
    public string reject_allfriend_success_head;
    [HideInInspector]        
    public string reject_allfriend_success_text;
    [HideInInspector]        
    public string result_next;
    [HideInInspector]        
    public string complete;

    /// <summary>
    /// Loads the prefab only while the cache is empty. It then instantiates the prefab and caches
    /// the LocalizeRuntimeMenu component read from the loaded prefab. Later calls return the cached
    /// reference without loading again. If nothing is found at Path, the prefab is null and the
    /// first access throws.
    /// </summary>
    public static LocalizeRuntimeMenu Instance
    {
        get
        {
            if(instance == null)
            {
                GameObject prefab = Resources.Load(Path) as GameObject;
                GameObject.Instantiate(prefab);
                instance = prefab.GetComponent<LocalizeRuntimeMenu>();
                instance.gameObject.SetActive(true);
            }

            return instance;
        }
    }

    /// <summary>
    /// Clearing the static reference means the next Instance access loads from Resources again,
    /// rather than keeping a reference to a destroyed object.
    /// </summary>
    void OnDestroy()
    {
        instance = null;
    }

    /// <summary>
    /// Returns the prefab asset from Resources each time. It neither instantiates it nor fills the
    /// Instance cache.
    /// </summary>
    public static GameObject Select()
    {
        return Resources.Load(Path) as GameObject;
    }
}
