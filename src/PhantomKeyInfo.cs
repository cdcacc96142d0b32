/*
 * Instantiates an info popup under a given root, fills it from an enemy's name, HP and first
 * behaviour, and loads its image asynchronously; OnOk fires onOk, reverses the scale tween, then
 * fires onFinished and destroys the popup.
 */
using UnityEngine;

public class PhantomKeyInfo : MonoBehaviour {
	public const string PREFAB_RESOURCE = "PhantomKeyInfo";

	public UILabel phantomKeyName,
				   hp,
				   atk,
				   cd,
				   skillName,
				   skillDesc;

	public UITexture phantomKeyImage;


	private TweenScale tweenScale;

	public System.Action onOk;
	public System.Action onFinished;


	/// <summary>
	/// Callers set onOk and onFinished on the returned instance.
	/// </summary>
	public static PhantomKeyInfo Show (GameObject root, Enemy enemy) {
		GameObject pfbPhantomKeyInfo = (GameObject)Resources.Load(PREFAB_RESOURCE, typeof(GameObject));
		GameObject gobInfo = NGUITools.AddChild(root, pfbPhantomKeyInfo);
		PhantomKeyInfo infoScript = gobInfo.GetComponent<PhantomKeyInfo>();

		infoScript.FillInformation(enemy);

		return infoScript;
	}

	void FillInformation (Enemy enemy) {
		phantomKeyName.text = enemy.Name;
		hp.text = enemy.Hp.ToString();
		// Only the first behaviour is shown, so Behaviours needs at least one entry.
		atk.text = enemy.Behaviours[0].Atk.ToString();
		cd.text = enemy.Behaviours[0].Cd.ToString();
		// Without a skill, both skill labels keep the prefab's text.
		if(enemy.Behaviours[0].HasSkill){
			skillName.text = enemy.Behaviours[0].Skill.Name;
			skillDesc.text = enemy.Behaviours[0].Skill.Description;
		}

		DefaultImageLoader.Instance.LoadPhantomKeySmall(enemy.Details, delegate (Texture2D tex) {
			phantomKeyImage.mainTexture = tex;
		});
	}

	void Start () {
		// OnOk uses tweenScale, so Start must have run first.
		tweenScale = GetComponent<TweenScale>();
	}

	public void OnOk () {
		if (onOk != null) {
			onOk();
		}

		tweenScale.PlayReverse();
		tweenScale.SetOnFinished(delegate() {
			if (onFinished != null) {
				onFinished();
			}
			// Destruction and asset unloading wait until the reverse tween finishes.
			Destroy(gameObject);
            Resources.UnloadUnusedAssets();
		});
	}
}
