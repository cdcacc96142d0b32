// Stand-in for the 2dxFX shader effect _2dxFX_Jelly (plain stand-in, nothing is drawn): a component that
// keeps its _Alpha.
using UnityEngine;

public class _2dxFX_Jelly : MonoBehaviour
{
    public float _Alpha = 1f;
}
