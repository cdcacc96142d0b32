/*
 * Holds the game's pause state and a pausable frame delta built on an internal Timer. Static
 * properties reach the singleton through DynamicSingleton<TimeManager>. The nested
 * TimeManagerTimer forwards every member to those properties, so code holding the ITimer sees the
 * same values. Pause changes are broadcast as GamePause events, and deltaTime drops to zero while
 * either the game or the application is paused.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class TimeManager : DynamicSingleton<TimeManager>
{
    #region 静态变量
    static ITimer timer;
    public static ITimer Timer
    {
        get
        {
            return timer;
        }
    }
    #endregion

    #region 成员变量
    bool _pause;
    bool applicationPause;
    Timer _internalTimer;
    #endregion

    #region 成员方法
    protected override void OnAwake()
    {
        // The static Timer property stays null until this runs.
        _internalTimer = global::Timer.Create("_timeManagerTimer");
        timer = new TimeManagerTimer();
        Application.runInBackground = false;
    }
    void OnApplicationPause(bool pauseStatus)
    {
        applicationPause = pauseStatus;
    }
    #endregion

    #region 内置类
    internal class TimeManagerTimer : ITimer
    {
        public float timeScale
        {
            get
            {
                return TimeManager.timeScale;
            }
            set
            {
                TimeManager.timeScale = value;
            }
        }
        public float deltaTime
        {
            get
            {
                return TimeManager.deltaTime;
            }
        }
        public bool pause
        {
            get
            {
                return TimeManager.Pause;
            }
            set
            {
                TimeManager.Pause = value;
            }
        }
    }
    #endregion

    #region 属性
    bool pause
    {
        get
        {
            return _pause;
        }
        set
        {
            // An event is queued only when the state actually changes, so setting the same value
            // twice sends nothing.
            if (value)
            {
                if (!_pause)
                {
                    _pause = true;
                    EventManager.instance.QueueEvent(new Ixrovel.SymphonicPuzzle.BaseEvent(Events.GamePause, true));
                }
            }
            else
            {
                if (_pause)
                {
                    _pause = false;
                    EventManager.instance.QueueEvent(new Ixrovel.SymphonicPuzzle.BaseEvent(Events.GamePause, false));
                }
            }
        }
    }

    public static bool Pause
    {
        get
        {
            return DynamicSingleton<TimeManager>.Instance.pause;
        }
        set
        {
            DynamicSingleton<TimeManager>.Instance.pause = value;
        }
    }
    public static float deltaTime
    {
        get
        {
            // Application pause is recorded by OnApplicationPause. Either kind of pause reports
            // zero instead of the internal timer's delta.
            if (Pause || instance.applicationPause)
                return 0;
            return Instance._internalTimer.deltaTime;
        }
    }
    public static float timeScale
    {
        get
        {
            return DynamicSingleton<TimeManager>.Instance._internalTimer.timeScale;
        }
        set
        {
            DynamicSingleton<TimeManager>.Instance._internalTimer.timeScale = value;
        }
    }
    #endregion

    #region 静态方法
    /// <summary>
    /// Adds the pause-aware deltaTime once per frame, so time spent paused does not advance the
    /// wait. With 0.25 per frame, seconds = 1 finishes after four yields. A value of zero or less
    /// ends without yielding.
    /// </summary>
    IEnumerator _WaitForSeconds(float seconds)
    {
        float t = 0;
        while (t < seconds)
        {
            t += deltaTime;
            yield return null;
        }
    }
    public static IEnumerator WaitForSeconds(float seconds)
    {
        return Instance._WaitForSeconds(seconds);
    }
    #endregion
}
