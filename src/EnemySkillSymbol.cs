/*
 * Setters push a texture onto the object's GUITexture and a string onto the linked GUIText.
 */
using UnityEngine;

public class EnemySkillSymbol : BaseMonoBehaviour {
    public GUIText text;

	#region SkillSymbol implementation

	public Texture2D Texture {
		set {
			guiTexture.texture = value;
		}
	}

	public string Text {
		set {
			text.text = value;
		}
	}

	#endregion
}
