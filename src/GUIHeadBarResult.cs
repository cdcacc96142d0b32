/*
 * Shows the player's name, level, experience bar, coins and gems on the result screen. Init finds
 * the scene's instance, caches Player.Instance and pushes each value through the property setters,
 * which store the value and rewrite the matching label. UpdateValue re-reads the cached player the
 * same way.
 */
using UnityEngine;

public class GUIHeadBarResult : MonoBehaviour {
			
	public UILabel usernameLabel;
	public UILabel levelLabel;
	public UILabel percentLabel;
	public UISprite expTubeSprite;
	
	public UILabel coinLabel;
	public UILabel gemLabel;
	
	private int level;
	private int coin;
	private int gem;
	private float expPercent;
	
	private Player player;
	
	public static GUIHeadBarResult Init(){
		GUIHeadBarResult script = (GUIHeadBarResult)FindObjectOfType(typeof(GUIHeadBarResult));
		Player player = Player.Instance;
		
		script.player = player;		
		script.usernameLabel.text = player.Username;
		
		script.level = player.Level;
		script.coin = player.Coins;
		script.gem = player.Diamonds;
		// Experience ratio computed in floats, e.g. 45 of 100 gives 0.45, which the ExpPercent
		// setter clamps to 0..1 before filling the tube.
		script.expPercent = (float)player.Exp/(float)player.NextLevelExp;
		
		script.Level = script.level;
		script.Coin = script.coin;
		script.GemStone = script.gem;
		script.ExpPercent = script.expPercent;
		
		return script;
	}
	public void UpdateValue(){
		Level = player.Level;
		Coin = player.Coins;
		GemStone = player.Diamonds;		
		ExpPercent = (float)player.Exp/(float)player.NextLevelExp;
		Username = player.Username;
	}
	
	/// <summary>
	/// The getter reads the cached player, while the setter only rewrites the label and stores
	/// nothing.
	/// </summary>
	public string Username {
		get { return player.Username; }
		set { usernameLabel.text = value; }
	}
	
	public int Level {
		get { return level; }
		set { 
			level = value;
			// Prefixes the number, e.g. level 12 shows as LV.12.
			levelLabel.text =  "LV." + level;
		}
	}
	public int Coin {
		get { return coin; }
		set { 
			coin = value;
			// Adds group separators, e.g. 1234567 shows as 1,234,567 in an English culture.
			coinLabel.text = coin.ToString("#,0");
		}
	}
	public int GemStone {
		get { return gem; }
		set { 
			gem = value;
			gemLabel.text = gem.ToString("#,0");
		}
	}	
	public float ExpPercent {
		get { return expPercent; }
		set { 
			expPercent = Mathf.Clamp01(value);			
			
			expTubeSprite.fillAmount = expPercent;			
			percentLabel.text = EnhancedMath.RoundDown(expPercent, 2).ToString("P0"); 
		}
	}
}
