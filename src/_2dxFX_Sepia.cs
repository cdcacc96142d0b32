using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu("2DxFX/Standard/GrayScale")]
[System.Serializable]
public class _2dxFX_Sepia : MonoBehaviour
{
	[HideInInspector]
	public Material ForceMaterial;
	[HideInInspector]
	public int ShaderChange; //-- prevents continues change of shader

	Material tempMaterial;
	Material defaultMaterial;

	[HideInInspector]
	public bool ActiveChange = true;
	string shader = "2DxFX/Standard/Sepia";
	
	[Range(0,1)][HideInInspector]
	public float _Alpha = 1.0f;
	
	[HideInInspector][Range(0,1)]
	public float _EffectAmount = 1.0f;
	

	void Start()
	{
		ShaderChange = 0;
	}

	public void CallUpdate()
	{
		this.Update();
	}


	void Update()
	{
		// ShaderChange 0 means the own material is in use and 1 means ForceMaterial is, so each
		// swap runs once per transition.
		if(ShaderChange == 0)
		{
			if(ForceMaterial != null)
			{
				ShaderChange = 1;
				// Drop the own material before ForceMaterial replaces it.
				if(tempMaterial!=null)
				{
					DestroyImmediate(tempMaterial);
				}
				this.renderer.sharedMaterial = ForceMaterial;
				ForceMaterial.hideFlags = HideFlags.None;
				ForceMaterial.shader = Shader.Find(shader);
			}
		}
		if(ForceMaterial == null)
		{
			if(ShaderChange == 1)
			{
				if(tempMaterial!=null)
				{
					DestroyImmediate(tempMaterial);
				}
				tempMaterial = new Material(Shader.Find(shader));
				tempMaterial.hideFlags = HideFlags.None;
				this.renderer.sharedMaterial = tempMaterial;
				ShaderChange = 0;
			}
		}
		if(ActiveChange == true)
		{
			// The shader receives the inverse of _Alpha, so 1 sends 0 and 0.25 sends 0.75.
			this.renderer.sharedMaterial.SetFloat("_Alpha", 1.0f - _Alpha);
			// _EffectAmount drives the shader's _Distortion property.
			this.renderer.sharedMaterial.SetFloat("_Distortion", _EffectAmount);
		}
	}

	void OnDestroy()
	{
		// Only editor edit-mode teardown reverts the renderer.
		if(!Application.isPlaying && Application.isEditor)
		{
			if(tempMaterial!=null)
			{
				DestroyImmediate(tempMaterial);
			}
			if(gameObject.activeSelf && defaultMaterial!=null)
			{
				this.renderer.sharedMaterial = defaultMaterial;
				this.renderer.sharedMaterial.hideFlags = HideFlags.None;
			}
		}
	}

	void OnDisable()
	{
		// Restore the default sprite material only while the object itself stays active.
		if(gameObject.activeSelf && defaultMaterial!=null)
		{
			this.renderer.sharedMaterial = defaultMaterial;
			this.renderer.sharedMaterial.hideFlags = HideFlags.None;
		}
	}

	void OnEnable()
	{
		if(defaultMaterial == null)
		{
			defaultMaterial = new Material(Shader.Find("Sprites/Default"));
		}
		
		if(ForceMaterial == null)
		{
			ActiveChange = true;
			tempMaterial = new Material(Shader.Find(shader));
			tempMaterial.hideFlags = HideFlags.None;
			this.renderer.sharedMaterial = tempMaterial;
		}
		else
		{
			ForceMaterial.shader = Shader.Find(shader);
			ForceMaterial.hideFlags = HideFlags.None;
			this.renderer.sharedMaterial = ForceMaterial;
		}
	}


}
