/*
 * Serves fixed asset path strings for GUI sprites, textures, prefabs and particles from one lazily
 * created component. Some paths sit in private fields read through get-only properties, others are
 * public readonly fields, and one is a literal returned by its getter. Instance builds the holder
 * GameObject on first access, and OnDestroy clears the cached reference so a later access builds
 * another.
 */
using UnityEngine;

public class ResourcePathBeta : MonoBehaviour
{
    private static ResourcePathBeta instance;
    
    /// <summary>
    /// Builds a GameObject named "(GUI)ResourcePathBeta" with this component when nothing is
    /// cached. Nothing marks it DontDestroyOnLoad, so a scene change can destroy it; a copy placed
    /// in a scene by hand is never cached, because only this getter sets instance.
    /// </summary>
    public static ResourcePathBeta Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject go = new GameObject("(GUI)ResourcePathBeta");
                instance = go.AddComponent<ResourcePathBeta>();
            }
            return instance;
        }
    }
    
    /// <summary>
    /// Drops the static reference when the component is destroyed, so the next Instance access
    /// creates a fresh holder.
    /// </summary>
    private void OnDestroy()
    {
        instance = null;
    }
    
	#region Private Variables
	
	// Inventory
	private string reStone = "GUI/Inventory/RS";
	private string bagType = "GUI/Result/TypeItems/bag_drop_s";
	private string cardType = "GUI/Result/TypeItems/card_drop_s";
	/// <summary>
	/// Boxes 1 to 3 are exposed as T_BATON_COPPER, T_BATON_SILVER and T_BATON_GOLD; box 4 lives in
	/// the public BATON_EPIC_BOX_SPRITE field instead.
	/// </summary>
	private string batonType1 = "GUI/Result/TypeItems/batonbox_drop_1_s";
	private string batonType2 = "GUI/Result/TypeItems/batonbox_drop_2_s";
	private string batonType3 = "GUI/Result/TypeItems/batonbox_drop_3_s";
	
	// Band_Sacrifice 
	private string smallPk = "GUI/smallPhantomKey";
	/// <summary>
	/// Unlike the small key image, this path points outside the GUI folder.
	/// </summary>
	private string largePk = "CharacterImageLarge/PT Grand Piano";
	
	//Loading 
	private string loadingS = "GUI/Loading/loading size S";
	private string loadingL = "GUI/Loading/loading size L";
	
	//SoldDialog
	private string sold2D = "GUI/04-2 Orch Coin";
	
	//Province Head Sprite
	private string destraHead = "GUI/Region/Images/Destra True size";
	/// <summary>
	/// Province header images, reachable only through the Obsolete *_HEAD properties.
	/// </summary>
	private string festaHead = "GUI/Region/Images/Festa True size";
	private string glanzendHead = "GUI/Region/Images/Glanzen True size";
	private string heimlichHead = "GUI/Region/Images/HEIMLICH true size";
	private string meastoHead = "GUI/Region/Images/Maesto True size";
	
	//Warning Sprite
	[System.Obsolete]
	private string staminaWarning = "GUI/Warning/Stamina Warning";
	/// <summary>
	/// Both warning paths are Obsolete fields read only by Obsolete properties below.
	/// </summary>
	[System.Obsolete]
	private string inventorySlotWarning = "GUI/Warning/InventorySlot Warning";
	
	//Evo Loading Box Prefab
	private string evoLoadingBox = "GUI/Loading/Prefab/_Evolution Loading Panel";
	
	//Levlvl max particle for fix error
    private string acp3_4 = "GUI/Particle/Levelmax/ACP3_4";

    private string unknowSlotImage = "GUI/More/Images/unknow2";
    
	#endregion
	
	#region Public Variables
	/*====== VER_SELECT_PROVINCE Public Path String ======*/
    
    public readonly string DESTRA_PLACE_DROP_SPRITE   = "GUI/Mainmap/Province/Destra Place Drop";
    public readonly string FESTA_PLACE_DROP_SPRITE    = "GUI/Mainmap/Province/Festa Place Drop";
    public readonly string GLANZEND_PLACE_DROP_SPRITE = "GUI/Mainmap/Province/Glanzend Place Drop";
    public readonly string HEIMLICH_PLACE_DROP        = "GUI/Mainmap/Province/Heimlich Place Drop";
    public readonly string MAESTOHALL_PLACE_DROP_SPRITE = "GUI/Mainmap/Province/MaestoHall Place Drop";
    public readonly string TOMB_PLACE_DROP_SPRITE     = "GUI/Mainmap/Province/Tomb Place Drop";
    /// <summary>
    /// Aura sprites match the drop sprites above one for one by province, plus a Whirlpool aura
    /// with no drop counterpart; HEIMLICH_PLACE_DROP is the one drop path without the _SPRITE
    /// suffix, so look it up by that exact name.
    /// </summary>
    public readonly string DESTRA_PLACE_AURA_SPRITE   = "GUI/Mainmap/Province/Destra Place Aura";
    public readonly string FESTA_PLACE_AURA_SPRITE    = "GUI/Mainmap/Province/Festa Place Aura";
    public readonly string GLANZEND_PLACE_AURA_SPRITE = "GUI/Mainmap/Province/Glanzend Place Aura";
    public readonly string HEIMLICH_PLACE_AURA_SPRITE = "GUI/Mainmap/Province/Heimlich Place Aura";
    public readonly string MEASTOHALL_PLACE_AURA_SPRITE = "GUI/Mainmap/Province/MaestoHall Place Aura";
    public readonly string TOMB_PLACE_AURA_SPRITE     = "GUI/Mainmap/Province/Tomb Place Aura";
    public readonly string WHIRLPOOL_PLACE_AURA_SPRITE = "GUI/Mainmap/Province/Whirlpool Aura 720x960";
    
    /// <summary>
    /// Background textures for the full-card view, one faded and one black.
    /// </summary>
    public readonly string CARD_BG_KID_TEXTURE     = "GUI/FullCard/Images/Card BG Fade Kid";
    public readonly string CARD_BG_BLACK_TEXTURE   = "GUI/FullCard/Images/Card BG Black";
    
    /*===== OTHER PUBLIC PATH ======*/
    // Inventory
    [System.Obsolete]
    public readonly string ADD_IMAGE_SPRITE = "GUI/Inventory/Image/add slot";
    /// <summary>
    /// Fourth baton box image; the first three are private fields behind the T_BATON_ properties,
    /// so the four tiers are read from two places.
    /// </summary>
    public readonly string BATON_EPIC_BOX_SPRITE = "GUI/Result/TypeItems/batonbox_drop_4_s";
	public readonly string Guest_Unknow_Image = "GUI/Leaderboard/Images/user pic guest_unknown";
	
	// Gacha Hall
	public readonly string GH_BATON_COPPER_BOX_TEXTURE = "GUI/GachaHall/Images/Gacha Baton Copper Box";
	public readonly string GH_BATON_SILVER_BOX_TEXTURE = "GUI/GachaHall/Images/Gacha Baton Silver Box";
	public readonly string GH_BATON_GOLD_BOX_TEXTURE   = "GUI/GachaHall/Images/Gacha Baton Gold Box";
	public readonly string GH_BATON_VIOLET_BOX_TEXTURE = "GUI/GachaHall/Images/Gacha Baton Violet Box";
	
	public readonly string GH_BATON_COPPER_COVER_TEXTURE = "GUI/GachaHall/Images/Gacha Baton Copper Cover";
	public readonly string GH_BATON_SILVER_COVER_TEXTURE = "GUI/GachaHall/Images/Gacha Baton Silver Cover";
	public readonly string GH_BATON_GOLD_COVER_TEXTURE   = "GUI/GachaHall/Images/Gacha Baton Gold Cover";
	public readonly string GH_BATON_VIOLET_COVER_TEXTURE = "GUI/GachaHall/Images/Gacha Baton Violet Cover";
	
    /// <summary>
    /// Get-only wrappers over the private paths; nothing in this class reassigns those fields after
    /// initialization, so each getter returns the same string every time.
    /// </summary>
    public string RESTONE
    {
        get { return reStone; }
    }
    public string T_BAG_DROP
    {
        get { return bagType; }
    }
    public string T_CARD_DROP
    {
        get { return cardType; }
    }
    public string T_BATON_COPPER
    {
        get { return batonType1; }
    }
    public string T_BATON_SILVER
    {
        get { return batonType2; }
    }
    public string T_BATON_GOLD
    {
        get { return batonType3; }
    }
    /// <summary>
    /// Returns a literal on each read instead of a stored field, unlike the neighbouring
    /// properties.
    /// </summary>
    public string EMPTY_IMAGE_SPRITE
    {
        get { return "GUI/Band/Empty"; }
    }
    
    // Band_Sacrifice
    public string PK_SMALL
    {
        get { return smallPk; }
    }
    public string PK_LARGE
    {
        get { return largePk; }
    }
    
    //VER_LOADING Getting
    public string LOADING_SIZE_S
    {
        get { return loadingS; }
    }
    public string LOADING_SIZE_L
    {
        get { return loadingL; }
    }
    
    //VER_SOLD_DIALOG Getting
    public string SOLD_2D
    {
        get { return sold2D; }
    }
    /// <summary>
    /// The five province head properties and the two warning properties carry Obsolete, so any code
    /// using them gets a build warning.
    /// </summary>
    [System.Obsolete]
    public string DESTRA_HEAD
    {
        get { return destraHead; }
    }
    [System.Obsolete]
    public string FESTA_HEAD
    {
        get { return festaHead; }
    }
    [System.Obsolete]
    public string GLANZEND_HEAD
    {
        get { return glanzendHead; }
    }
    [System.Obsolete]
    public string HEIMLICH_HEAD
    {
        get { return heimlichHead; }
    }
    [System.Obsolete]
    public string MEASTO_HEAD
    {
        get { return meastoHead; }
    }
    [System.Obsolete]
    public string STAMINA_WARNING
    {
        get { return staminaWarning; }
    }
    [System.Obsolete]
    public string INVENTORY_SLOT_WARNING
    {
        get { return inventorySlotWarning; }
    }
    /// <summary>
    /// Points at a prefab, not an image sprite.
    /// </summary>
    public string Evo_Loading_Box_Prefab
    {
        get { return evoLoadingBox; }
    }
    public string LEVELMAX_PARTICLE_ACP3_4
    {
        get { return acp3_4; }
    }
	public string Unknow_Slot_Image
    {
        get { return unknowSlotImage; }
    }
	#endregion
	
}
