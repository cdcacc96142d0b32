using UnityEngine;

/// <summary>
/// The scene's table of the sprite names and colours the GUI picks by type (genre, instrument, rank,
/// reputation, ...). No art ships, so every sprite name is a blank placeholder until a scene sets it.
/// </summary>
public class GUISpriteNameResident : MonoBehaviour
{
    /// <summary>
    /// Cached; Unity's == reports a destroyed resident as null, so it is looked up again.
    /// </summary>
    private static GUISpriteNameResident instance;

    /// <summary>
    /// The resident in the scene; when none was placed, one is created with these defaults.
    /// </summary>
    public static GUISpriteNameResident Instance
    {
        get
        {
            if (instance == null)
            {
                // FindObjectOfType returns only active objects, so an inactive resident in the
                // scene is not found.
                instance = FindObjectOfType<GUISpriteNameResident>();
                if (instance == null)
                {
                    // The created resident carries only the field defaults below, not any values
                    // set in a scene.
                    instance = new GameObject("GUISpriteNameResident").AddComponent<GUISpriteNameResident>();
                }
            }
            return instance;
        }
    }

    /// <summary>
    /// The level at which a baton counts as fully levelled, the same cap the baton data uses.
    /// </summary>
    public int MaxBatonLevel
    {
        // Read from Server on every access, so it always matches the baton data's cap.
        get { return Server.BatonMaxLevel; }
    }

    /// <summary>
    /// The Card_Exp_ colours default to the same values as the matching Color_ instrument colours;
    /// each field is set separately, so changing one leaves the other.
    /// </summary>
    public Color Card_Exp_Keyboard_Color = new Color(0.25f, 0.55f, 1f);
    public Color Card_Exp_Mystery_Color = new Color(0.65f, 0.35f, 0.9f);
    public Color Card_Exp_Percussion_Color = new Color(1f, 0.3f, 0.3f);
    public Color Card_Exp_String_Color = new Color(1f, 0.8f, 0.2f);
    public Color Card_Exp_Wind_Color = new Color(0.3f, 0.85f, 0.4f);
    public Color Color_Edit_Count_Option = Color.green;
    public Color Color_Equal = Color.white;
    public Color Color_Game_Friend = Color.white;
    public Color Color_Keyboard = new Color(0.25f, 0.55f, 1f);
    /// <summary>
    /// Color_Less, Color_More and Color_Equal default to red, green and white.
    /// </summary>
    public Color Color_Less = Color.red;
    public Color Color_More = Color.green;
    public Color Color_Mystery = new Color(0.65f, 0.35f, 0.9f);
    public Color Color_Not_Friend = Color.gray;
    /// <summary>
    /// OZ_Enough and OZ_NotEnough default to white and red.
    /// </summary>
    public Color Color_OZ_Enough = Color.white;
    public Color Color_OZ_NotEnough = Color.red;
    public Color Color_Percussion = new Color(1f, 0.3f, 0.3f);
    public Color Color_String = new Color(1f, 0.8f, 0.2f);
    public Color Color_Wind = new Color(0.3f, 0.85f, 0.4f);
    /// <summary>
    /// Empty_, Fixed_ and Has_Option colours default to gray, white and green.
    /// </summary>
    public Color Empty_Option_Color = Color.gray;
    /// <summary>
    /// FB_ friend colours default to white for add, green for friend and gray for request sent.
    /// </summary>
    public Color FB_AddFriend_Color = Color.white;
    public Color FB_Friend_Color = Color.green;
    public Color FB_RequestSend_Color = Color.gray;
    public Color Fixed_Option_Color = Color.white;
    public Color Has_Option_Color = Color.green;
    public Color Skill_Tab_Brown_Colour = new Color(0.55f, 0.35f, 0.2f);
    public Color Skill_Tab_Purple_Colour = new Color(0.5f, 0.3f, 0.7f);

    /// <summary>
    /// Sprite names are meant to be set per scene in the inspector; the code here sets none.
    /// </summary>
    public string Add_Slot_Icon = "";
    public string Card_Baton_Genre = "";
    public string Card_Classic_Genre = "";
    public string Card_Country_Genre = "";
    public string Card_None_Black_Genre = "";
    public string Card_None_Gold_Genre = "";
    public string Card_Phantomkey_Genre = "";
    public string Card_Pop_Genre = "";
    public string Card_Reputation_Copper = "";
    public string Card_Reputation_Gold = "";
    public string Card_Reputation_Silver = "";
    public string Card_Reputation_Violet = "";
    public string Card_Rock_Genre = "";
    public string Deck_Battle_Button = "";
    public string Deck_Choose_Button = "";
    public string Deck_Feat_Button = "";
    public string Deck_Reset_Button = "";
    public string Genre_Classic_Slot = "";
    public string Genre_Country_Slot = "";
    public string Genre_None_Black_Slot = "";
    public string Genre_None_Gold_Slot = "";
    public string Genre_Pop_Slot = "";
    public string Genre_Rock_Slot = "";
    public string Green_Tag_Status = "";
    public string Inventory_Baton_Menu = "";
    public string Inventory_Misc_Menu = "";
    public string Inventory_Musician_Menu = "";
    public string Inventory_Phantomkey_Menu = "";
    public string Inventory_Quest_Menu = "";
    public string Keyboard_Slot = "";
    public string LB_Chart_On_Black = "";
    public string LB_Chart_On_Orange = "";
    public string LB_Chart_On_White = "";
    public string LB_Chart_On_Yellow = "";
    public string LB_Cup_Stone = "";
    public string LB_Note_Droped = "";
    public string LB_Note_Yellow = "";
    public string Leaderboard_Copper_Aura_Cup = "";
    public string Leaderboard_Gold_Aura_Cup = "";
    public string Leaderboard_Silver_Aura_Cup = "";
    public string Leaderboard_Sword_Aura_Damage_Goal = "";
    public string Leaderboard_Sword_Damage_Goal = "";
    public string Mystery_Slot = "";
    public string Percussion_Slot = "";
    public string Profile_Lock_Icon = "";
    public string Red_Tag_Status = "";
    public string Result_Black_Exp_Tube = "";
    public string Result_Keyboard_Exp_Tube = "";
    public string Result_Percussion_Exp_Tube = "";
    public string Result_String_Exp_Tube = "";
    public string Result_Wind_Exp_Tube = "";
    public string Sort_Genre_Classic_Ball = "";
    public string Sort_Genre_Country_Ball = "";
    public string Sort_Genre_Pop_Ball = "";
    public string Sort_Genre_Rock_Ball = "";
    public string Sort_Keyboard_Ball = "";
    public string Sort_Mystery_Ball = "";
    public string Sort_Percussion_Ball = "";
    public string Sort_String_Ball = "";
    public string Sort_Wind_Ball = "";
    /// <summary>
    /// Store_Coin runs 1 to 5 and Store_Melodian 1 to 7.
    /// </summary>
    public string Store_Coin_1 = "";
    public string Store_Coin_2 = "";
    public string Store_Coin_3 = "";
    public string Store_Coin_4 = "";
    public string Store_Coin_5 = "";
    public string Store_Leaderboard_Stamina_Icon = "";
    public string Store_Melodian_1 = "";
    public string Store_Melodian_2 = "";
    public string Store_Melodian_3 = "";
    public string Store_Melodian_4 = "";
    public string Store_Melodian_5 = "";
    public string Store_Melodian_6 = "";
    public string Store_Melodian_7 = "";
    public string Store_Stage_Stamina_Icon = "";
    public string String_Slot = "";
    public string Type_Black_Circle = "";
    public string Type_Blue_Circle = "";
    public string Type_Green_Circle = "";
    public string Type_Red_Circle = "";
    public string Type_Violet_Circle = "";
    public string Violet_Tag_Status = "";
    public string Wind_Slot = "";
}
