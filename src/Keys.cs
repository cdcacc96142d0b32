/*
 * Gathers the fixed strings used as preference and setting keys, JSON field names, resource paths
 * and on-disk file locations. It also holds helpers that build file URLs for patched images and
 * audio under the persistent patch folder, and that load localized text resources. Most URL
 * builders join PatchPath, a category folder, an optional size folder and a uid with ".png", then
 * add FileProtocol in front. When the chosen language has no localized resource, the default
 * language's resource is loaded instead.
 */
using System.Text;
using System.IO;
using UnityEngine;
using System.Security.Cryptography;
using System;
using CodeStage.AntiCheat.ObscuredTypes;

public static class Keys
{
	public const string DEFAULT_LANGUAGE_CODE = "en";

	public static string PatchVersionKey{
		get{ return "patch_version";}
	}

	[Obsolete]
	public static string DestinyStoneUID{
		get{ return "DS";}
	}
	public static string BatonMaxLevelKey{
		get{ return "_baton_max_level";}
	}
	public static string WorldBossPassiveStateKey{
		get{ return "_world_boss_passive_state_key";}
	}
	public static string WorldBossLeaderboardScoreKey{
		get{ return "_world_boss_leaderboard_score";}
	}
	public static string GameSessionExpiredKey{
		get{ return "_game_session_expired";}
	}
	public static string OpenStoryFinishedKey{
		get{ return "open_story_finished";}
	}
	public static string StoreItemDiamondsPriceKey{
		get{ return "store_item_diamonds_price";}
	}
	public static string StorePricesKey{
		get{ return "store_prices_2015_11_04";}
	}
	/// <summary>
	/// These config files sit directly in the patch folder; GetPathFilePath joins each fixed name
	/// onto PatchPath.
	/// </summary>
	public static string CharacterSkillConfigFilepath {
		get {return GetPathFilePath("NgDQnYj6D7Xs9B");}
	}

	public static string InventoryBuffConfigFilepath {
		get {return GetPathFilePath("0Yknp6E418");}
	}

	public static string BuffConfigFilepath {
		get {return GetPathFilePath("pcowfcVnGPyRLr");}
	}
	public static string StaminaPrice{
		get { return "stamin_price"; }
	}

	public static string LeaderboardStaminaPrice{
		get { return "leaderboard_stamina_price"; }
	}

	public static string StoreBatonDiamondsPriceKey{
		get{ return "store_baton_diamonds_price";}
	}
	
	public static string SpingChipsPriceKey{
		get{ return "spin_chips_price";}
	}

	public static string ExchangeRateKey{
		get{ return "exchange_rate";}
	}
	
	public static string ExtendSlotPriceKey{
		get{ return "extend_slot_price";}
	}

	public static string ExtendLimitFriendsNumberSizeKey{
		get { return "extend_limit_friends_number_size"; }
	}

	public static string ExtendLimitFriendsNumberPriceKey{
		get { return "extend_limit_friends_number_price"; }
	}

	public static string ExtendSlotSizeKey{
		get{ return "extend_slot_size";}
	}
	
	public static string InventoryChecksumKey{
		get{ return "inventory_checksum";}
	}

	public static string GameContextChecksumKey {
		get{ return "game_context_checksum";}
	}

	public static string LastApplicationPauseTimeKey{
		get{ return "last_application_pause";}
	}

	public static string UserHashField {
		get {return "userHash";}
	}
	public static string InventoryHashField {
		get {return "inventoryHash";}
	}
	public static string UserProgressHashField {
		get {return "userProgressHash";}
	}

	/// <summary>
	/// The atlas lives in persistentDataPath itself, not in the patch folder. CachedItemAtlasUrl
	/// puts the file scheme in front of it for URL-based loading.
	/// </summary>
	public static string CachedItemAtlasPath{
		get {return Application.persistentDataPath + "/items_atlas.png";}
	}
	public static string CachedItemAtlasUrl{
		get {return FileProtocol + CachedItemAtlasPath;}
	}

	[Obsolete]
	public static string ReStoneUID{
		get{ return "RS";}
	}

	public static string SharedCharacterKey{
		get {return "sharedCharacter";}
	}

	/// <summary>
	/// If no object has the "Game_Camera" tag, FindWithTag returns null and reading camera throws
	/// NullReferenceException.
	/// </summary>
	public static Camera FindGameCamera(){
		return GameObject.FindWithTag("Game_Camera").camera;
	}

	public static string ServerSecret{
		get{ return "_server_secret"; }
	}

	public static string ValidationMessageFile{
		get{return "ValidationMessage.txt";}
	}

	public static string PatchPath{
		get {return Application.persistentDataPath + "/patch";}
	}

	/// <summary>
	/// Fixed name of the game context file; GameContextFilepath joins it onto persistentDataPath.
	/// </summary>
	public static string GameContextFilename {
		get {
			return "bbe4b182531fb4f0f050501a056c6bc289eddea022bc559204a72775f49d4dc8";
		}
	}

	public static string GameContextFilepath {
		get { 
			return Application.persistentDataPath + "/" + GameContextFilename;
		}
	}

	public static string PersistenceInventoryFilepath {
		get { 
			return Application.persistentDataPath + "/" + PersistenceInventoryFilename;
		}
	}

	/// <summary>
	/// Private, so callers only get the full path through PersistenceInventoryFilepath.
	/// </summary>
	private static string PersistenceInventoryFilename {
		get { return "f830c1e33b0ca896450d5a47b7a89e1e4596398390adc8ccc13e0d169bb741b3"; }
	}

	/// <summary>
	/// The filename is joined as given, with no folder or extension added.
	/// </summary>
	public static string getStageDetailsCachedFilepath (string filename) {
		return Application.persistentDataPath + "/" + filename;
	}
		
	public static string CharacterSetTextureResource{
		get{ return "GUI/Reward/Musician Set";}
	}
	public static string PhantomKeySetTextureResource{
		get{return "GUI/Reward/PK Set";}
	}
	public static string WoodenBoxTextureResource{
		get{return "GUI/Result/TypeItems/batonbox_drop_1_s";}
	}
	public static string StaminaTextureResource{
		get{return "GUI/Reward/Stamina Warning";}
	}
	public static string YellowStaminaTextureResource{
		get{return "GUI/Reward/Yellow Stamina";}
	}
	public static string CoinTextureResource{
		get{return "GUI/Reward/OZ Coin";}
	}
	public static string DiamondTextureResource{
		get{return "GUI/Reward/Melodian Stone";}
	}
	public static string ChipTextureResource{
		get{return "GUI/Reward/chip";}
	}

	public static string DiscTextureResource{
		get{return "GUI/Reward/Disc Alternative";}
	}
	public static string SilverBoxTextureResource{
		get{return "GUI/Result/TypeItems/batonbox_drop_2_s";}
	}
	public static string GoldBoxTextureResource{
		get{return "GUI/Result/TypeItems/batonbox_drop_3_s";}
	}
	public static string EpicBoxTextureResource{
		get{return "GUI/Result/TypeItems/batonbox_drop_4_s";}
	}

	public static string LastSelectedDeck{
		get{ return "last_selected_deck"; }
	}

	public static string FileProtocol{
		get {
			return Application.platform == RuntimePlatform.WindowsPlayer 
				|| Application.platform == RuntimePlatform.WindowsEditor 
				? "file:///" : "file://";
		}
	}

	public static string GetPhantomKeyEffectPrefabPath(string name)
	{
		return "PhantomKeyEffects/" + name;
	}

	public static string GetCharacterSkillEffecPrefabPath(string name)
	{
		return "CharacterSkillEffects/" + name;
	}

	public static string GetItemDropEffectPrefabPath(string name) 
	{
		return "ItemDropEffects/" + name;
	}

	public static GameObject GetCharacterSkillEffecPrefab(string name){
		return Resources.Load<GameObject>(GetCharacterSkillEffecPrefabPath(name));
	}

	/// <summary>
	/// Audio uses the same uid choice as the character images, so a released form with a parent
	/// plays the parent's file. Example: uid "X" gives FileProtocol + PatchPath + "/Audios/X.mp3".
	/// </summary>
	public static string GetAudioFilePath(CharacterDetails characterDetails){
		string filename = GetCharacterImageUid(characterDetails);
		return FileProtocol + PatchPath + "/Audios/" + filename+ ".mp3";
	}

	/// <summary>
	/// Example: uid "sword" gives FileProtocol + PatchPath + "/images/item/sword.png".
	/// </summary>
	public static string GetItemImageUrl(ItemDetails itemDetails){
		return FileProtocol + string.Join("/", new string[] {
			PatchPath, "images", "item", itemDetails.uid + ".png"
		});
	}

	public static string GetBatonImageLargelUrl(BatonDetails batonDetails){
		return FileProtocol + string.Join("/", new string[] {
			PatchPath, "images", "baton", "large", batonDetails.uid + ".png"
		});
	}

	public static string GetBatonImageSmalllUrl(BatonDetails batonDetails){
		return FileProtocol + string.Join("/", new string[] {
			PatchPath, "images", "baton", "small", batonDetails.uid + ".png"
		});
	}	

	/// <summary>
	/// A released form with a non-empty parentUid reuses its parent's images. In every other case,
	/// including an empty parentUid, the character's own uid is used.
	/// </summary>
	private static string GetCharacterImageUid(CharacterDetails character){
		if (character.IsReleasedForm && !string.IsNullOrEmpty(character.parentUid)) {
			return character.parentUid;
		}

		return character.uid;
	}

	public static string GetCharacterImageSmallUrl(CharacterDetails character){
		return FileProtocol + string.Join("/", new string[] {
			PatchPath, "images", "character", "small", GetCharacterImageUid(character) + ".png"
		});
	}

	public static string GetCharacterImageGameUrl(CharacterDetails character){
		return FileProtocol + string.Join("/", new string[] {
			PatchPath, "images", "character", "game", GetCharacterImageUid(character) + ".png"
		});
	}

	public static string GetCharacterImageMediumUrl(CharacterDetails character){
		return FileProtocol + string.Join("/", new string[] {
			PatchPath, "images", "character", "medium", GetCharacterImageUid(character) + ".png"
		});
	}

	public static string GetCharacterImageLargeUrl(CharacterDetails character){
		return FileProtocol + string.Join("/", new string[] {
			PatchPath, "images", "character", "large", GetCharacterImageUid(character) + ".png"
		});
	}

	public static string GetPhantomKeyImageSmallUrl(EnemyDetails enemy){
		return FileProtocol + string.Join("/", new string[] {
			PatchPath, "images", "phantomkey", "small", enemy.uid + ".png"
		});
	}

	public static string GetPhantomKeyImageMediumUrl(EnemyDetails enemy){
		return FileProtocol + string.Join("/", new string[] {
			PatchPath, "images", "phantomkey","medium", enemy.uid + ".png"
		});
	}
	
	/// <summary>
	/// Delegates to the string overload, so both overloads build the same large image URL.
	/// </summary>
	public static string GetPhantomKeyImageLargeUrl(EnemyDetails enemy){
		return GetPhantomKeyImageLargeUrl(enemy.uid);
	}

	public static string GetPhantomKeyImageLargeUrl(string enemyUid){
		return FileProtocol + string.Join("/", new string[] {
			PatchPath, "images", "phantomkey", "large", enemyUid + ".png"
		});
	}

	public static string GetPhantomKeyImageTriggerUrl(EnemyDetails enemy){
		return FileProtocol + string.Join("/", new string[] {
			PatchPath, "images", "phantomkey","trigger", enemy.uid + ".png"
		});
	}

	/// <summary>
	/// Joins with "/" whatever the platform, matching the separators used by the URL builders.
	/// </summary>
	public static string GetPathFilePath(string filename){
		return string.Join("/", new string[] {
			PatchPath,
			filename
		});
	}

	/// <summary>
	/// The default "en" has the same value as DEFAULT_LANGUAGE_CODE.
	/// </summary>
	public static string GetPatchI18nFilePath(string filename, string languageCode = "en"){
		return string.Join("/", new string[] {
			PatchPath,
			"Languages",
			languageCode,
			filename
		});
	}

	/// <summary>
	/// Resources.Load paths carry no extension, so the extension is dropped. Example: "strings.txt"
	/// with lang "fr" becomes "Languages/fr/strings".
	/// </summary>
	static string GetI18nResourcePath(string filename, string lang){
		return string.Join("/", new string[] {
			"Languages", 
			lang, 
			Path.GetFileNameWithoutExtension(filename)
		});
	}

	public static TextAsset GetI18nResource(string filename){
		// The chosen language comes from the "Language" entry in ObscuredPrefs, or "en" when none
		// is stored.
		string lang = ObscuredPrefs.GetString("Language", DEFAULT_LANGUAGE_CODE);
		var resource = UnityEngine.Resources.Load<TextAsset>(GetI18nResourcePath(filename, lang));
		// Falls back to the default language folder; if that is missing too, null is returned.
		if (resource == null){
			resource = UnityEngine.Resources.Load<TextAsset>(GetI18nResourcePath(filename, DEFAULT_LANGUAGE_CODE));
		}
		return resource;
	}
}
