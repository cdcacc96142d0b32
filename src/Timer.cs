using UnityEngine;

/// <summary>
/// A clock of its own on a named GameObject: deltaTime is the frame time times timeScale, or 0 while
/// paused.
/// </summary>
public class Timer : MonoBehaviour, ITimer
{
    private bool paused;
    private float scale = 1f;

    public static Timer Create(string name)
    {
        return new GameObject(name).AddComponent<Timer>();
    }

    public bool pause
    {
        get { return paused; }
        set { paused = value; }
    }

    public float timeScale
    {
        get { return scale; }
        set { scale = value; }
    }

    public float deltaTime
    {
        get { return paused ? 0f : Time.deltaTime * scale; }
    }
}
