// Stand-in for the iTween animation library (global iTween; plain stand-in, nothing is eased): a tween
// waits out its delay and its time (or distance / speed), snaps the object to the end and sends its
// "onstart" and "oncomplete" methods by name, as Unity's SendMessage would.
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType
    {
    }

    private Hashtable args;
    private Vector3[] path;
    private bool isLocal;
    private float delay;
    private float duration;
    private float elapsed;
    private bool started;
    private bool stopped;

    /// <summary>Builds the argument table from name/value pairs.</summary>
    public static Hashtable Hash(params object[] args)
    {
        Hashtable table = new Hashtable(args.Length / 2);
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            table[args[i]] = args[i + 1];
        }
        return table;
    }

    /// <summary>Moves target to "position", or along "path" to its last node.</summary>
    public static void MoveTo(GameObject target, Hashtable args)
    {
        iTween tween = target.AddComponent<iTween>();
        tween.args = args;
        tween.path = Arg("path", args) as Vector3[];
        tween.isLocal = Arg("islocal", args) is bool local && local;
        tween.delay = Number("delay", args, 0f);
    }

    /// <summary>A shake ends where it started, so nothing is moved.</summary>
    public static void ShakePosition(GameObject target, Vector3 amount, float time)
    {
    }

    /// <summary>Stops every tween on target; their callbacks are not sent.</summary>
    public static void Stop(GameObject target)
    {
        foreach (iTween tween in target.GetComponents<iTween>())
        {
            tween.stopped = true;
            Destroy(tween);
        }
    }

    private void Update()
    {
        if (stopped)
        {
            return;
        }
        elapsed += Time.deltaTime;
        if (!started && elapsed >= delay)
        {
            started = true;
            duration = Duration();
            Send("onstart");
        }
        if (started && elapsed - delay >= duration)
        {
            stopped = true;
            if (path != null || Arg("position", args) is Vector3)
            {
                Vector3 end = path != null ? path[path.Length - 1] : (Vector3)Arg("position", args);
                if (isLocal)
                {
                    transform.localPosition = end;
                }
                else
                {
                    transform.position = end;
                }
            }
            Destroy(this);
            Send("oncomplete");
        }
    }

    /// <summary>"time", or the distance to cover divided by "speed"; one second when neither is given.</summary>
    private float Duration()
    {
        float speed = Number("speed", args, 0f);
        if (Arg("time", args) != null || speed <= 0f)
        {
            return Number("time", args, 1f);
        }
        float distance = 0f;
        if (path != null)
        {
            for (int i = 1; i < path.Length; i++)
            {
                distance += Vector3.Distance(path[i - 1], path[i]);
            }
        }
        else if (Arg("position", args) is Vector3 end)
        {
            distance = Vector3.Distance(isLocal ? transform.localPosition : transform.position, end);
        }
        return distance / speed;
    }

    /// <summary>Calls the method named by args[name] on every component of args[name + "target"].</summary>
    private void Send(string name)
    {
        string method = Arg(name, args) as string;
        if (string.IsNullOrEmpty(method))
        {
            return;
        }
        GameObject target = Arg(name + "target", args) as GameObject ?? gameObject;
        object parameter = Arg(name + "params", args);
        if (target == null)
        {
            return;
        }
        foreach (MonoBehaviour component in target.GetComponents<MonoBehaviour>())
        {
            foreach (MethodInfo info in component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (info.Name == method && info.GetParameters().Length <= 1)
                {
                    info.Invoke(component, info.GetParameters().Length == 0 ? null : new object[] { parameter });
                    break;
                }
            }
        }
    }

    /// <summary>Keys are matched without regard to case ("isLocal" and "islocal" are one key).</summary>
    private static object Arg(string key, Hashtable args)
    {
        foreach (DictionaryEntry entry in args)
        {
            if (string.Equals(entry.Key as string, key, StringComparison.OrdinalIgnoreCase))
            {
                return entry.Value;
            }
        }
        return null;
    }

    private static float Number(string key, Hashtable args, float fallback)
    {
        object value = Arg(key, args);
        return value == null ? fallback : Convert.ToSingle(value);
    }
}
