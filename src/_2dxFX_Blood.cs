using UnityEngine;

//DONT TOUCH------START
[AddComponentMenu("2DxFX/Standard/Blood")]
[ExecuteInEditMode]
//DONT TOUCH------END
[System.Serializable]
public class _2dxFX_Blood : MonoBehaviour
{
//DONT TOUCH------START
	[HideInInspector]
	public Material ForceMaterial;
	
	[HideInInspector]
	public bool ActiveChange = true;
	
	
	[HideInInspector]
	public Texture2D __MainTex2;

	
	[HideInInspector]
	public int ShaderChange;
	
	Material tempMaterial;

	Material defaultMaterial;
	
	private string shader = "2DxFX/Standard/Blood";
//DONT TOUCH------END
	
	//Use this to change the Alpha
	[Range(0,1),HideInInspector]public float _Alpha = 1;

	[Range(0.0f, 1.0f), HideInInspector]public float TurnToLiquid = 0.052f;

	[Range(0.0f, 1.0f),HideInInspector]public float Heat = 1;
	
	//Use this to change the Speed
	[Range(0.0f, 4.0f),HideInInspector]public float Speed = 1;
		
	[Range(0.0f, 1.0f),HideInInspector]public float EValue = 1;
	
	[Range(-4.0f, 4.0f),HideInInspector]public float Light = 3;
	
	void Start()
	{
		//DONT TOUCH------START
		__MainTex2 = Resources.Load("_2dxFX_WaterTXT") as Texture2D;

				
		// 0 lets the first Update apply ForceMaterial if one is assigned.
		ShaderChange = 0;
		
		renderer.sharedMaterial.SetTexture ("_MainTex2", __MainTex2);
		//DONT TOUCH------END	
	}
	

	
    public void CallUpdate()
    {
        Update();
    }
	
	/// <summary>
	/// The shader gets _Alpha inverted, so _Alpha 1 is sent as 0.
	/// </summary>
	void Update()
	{
		//DONT TOUCH------START
		if (ShaderChange == 0)
		if(ForceMaterial != null)
		{
			
			
	
			// 1 marks ForceMaterial as the material in use. The block below switches to a fresh
			// temporary material once ForceMaterial is cleared, then sets this back to 0.
			ShaderChange = 1;
			
			if(tempMaterial != null)
			{
				DestroyImmediate(tempMaterial);
			}
			
			renderer.sharedMaterial = ForceMaterial;
			ForceMaterial.hideFlags = HideFlags.None;
			// ForceMaterial's own shader is overwritten with the blood shader.
			ForceMaterial.shader = Shader.Find(shader);
			

		}
		if(ForceMaterial == null)
		if(ShaderChange == 1)
		{
			
			
			
			if(tempMaterial != null)
			{
			DestroyImmediate(tempMaterial);
			}
			tempMaterial = new Material(Shader.Find(shader));
			tempMaterial.hideFlags = HideFlags.None;
			renderer.sharedMaterial = tempMaterial;
			ShaderChange = 0;
		}
				
		//DONT TOUCH------END
		
		if(ActiveChange)
		{	
		//DONT TOUCH------START
		renderer.sharedMaterial.SetFloat ("_Alpha", 1-_Alpha);
		// Heat reaches the shader as "_Distortion".
		renderer.sharedMaterial.SetFloat ("_Distortion", Heat);
		renderer.sharedMaterial.SetFloat ("_Speed", Speed);
		renderer.sharedMaterial.SetFloat ("EValue", EValue);

		renderer.sharedMaterial.SetFloat ("Light", Light);

		renderer.sharedMaterial.SetFloat ("TurnToLiquid", TurnToLiquid);
		
		//DONT TOUCH------END
		}
	}
	
	//DONT TOUCH------START
	void OnDestroy()
	{

		// The temporary material is destroyed here only in the editor outside play mode.
		if(Application.isPlaying == false)
		if(Application.isEditor == true)
		{
			if(tempMaterial != null)
			{
				DestroyImmediate(tempMaterial);
			}
			
			if(gameObject.activeSelf)
			if(defaultMaterial != null)
			{
				renderer.sharedMaterial = defaultMaterial;
				renderer.sharedMaterial.hideFlags = HideFlags.None;
			}
		}
	
	}
	
	void OnDisable()
	{
		// Runs only when the object is still active, meaning the component alone was disabled. The
		// sprite then falls back to the default sprite material.
		if(gameObject.activeSelf)
		if(defaultMaterial != null)
		{
			renderer.sharedMaterial = defaultMaterial;
			renderer.sharedMaterial.hideFlags = HideFlags.None;
		}
	}
	
	void OnEnable()
	{	
		

		// Created once and reused across disable and enable cycles.
		if(defaultMaterial == null)
		{
			defaultMaterial = new Material(Shader.Find("Sprites/Default"));
		}
		
		
		
		if(ForceMaterial == null)
		{
			ActiveChange = true;
			tempMaterial = new Material(Shader.Find(shader));
			
			tempMaterial.hideFlags = HideFlags.None;
			
			renderer.sharedMaterial = tempMaterial;
			
			
			
			__MainTex2 = Resources.Load("_2dxFX_WaterTXT") as Texture2D;
			
		}
		
		if(ForceMaterial)
		{
			ForceMaterial.shader = Shader.Find(shader);
			ForceMaterial.hideFlags = HideFlags.None;
			renderer.sharedMaterial = ForceMaterial;
			__MainTex2 = Resources.Load("_2dxFX_WaterTXT") as Texture2D;
		}
		
		// Skipped if the resource failed to load.
		if(__MainTex2)
		{
			__MainTex2.wrapMode = TextureWrapMode.Repeat;
			renderer.sharedMaterial.SetTexture ("_MainTex2", __MainTex2);
		}
		
	}
	//DONT TOUCH------END

}
