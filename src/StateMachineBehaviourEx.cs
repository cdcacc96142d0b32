using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

/// <summary>
/// Component driven by an enum state. Setting currentState runs the subclass's Old_ExitState, then
/// New_EnterState, which is started as a coroutine when it returns IEnumerator; New_Update then runs
/// every frame. State methods are found by name and may be private; missing ones are skipped.
/// The engine calls only the most derived Awake and Update, so subclasses override OnAwake and
/// declare no Awake or Update of their own.
/// </summary>
public class StateMachineBehaviourEx : BaseMonoBehaviour
{
    private object state;
    private MethodInfo updateMethod;
    private readonly Stack<object> callers = new Stack<object>();

    /// <summary>
    /// Any enum value; null until the first state is set. Setting the same state again re-enters it.
    /// Setting it ends any pending Call, so a later Return of the called state does nothing.
    /// </summary>
    public object currentState
    {
        get
        {
            return state;
        }
        set
        {
            InvokeStateMethod("ExitState", null);
            callers.Clear();
            Enter(value);
        }
    }

    private void Awake()
    {
        OnAwake();
    }

    protected virtual void OnAwake()
    {
    }

    private void Update()
    {
        if (updateMethod != null)
        {
            updateMethod.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }

    private void Enter(object newState)
    {
        state = newState;
        updateMethod = FindStateMethod("Update");
        IEnumerator routine = InvokeStateMethod("EnterState", null) as IEnumerator;
        if (routine != null)
        {
            StartCoroutine(routine);
        }
    }

    /// <summary>
    /// Enters the given state as a nested one. The current state is not exited; Return goes back to
    /// it.
    /// </summary>
    protected void Call(object calledState)
    {
        callers.Push(state);
        Enter(calledState);
    }

    /// <summary>
    /// Exits the called state and goes back to the state that made the Call, without entering that
    /// one again, so its running EnterState coroutine and its Update just go on.
    /// </summary>
    protected void Return()
    {
        if (callers.Count == 0)
        {
            return;
        }
        InvokeStateMethod("ExitState", null);
        state = callers.Pop();
        updateMethod = FindStateMethod("Update");
    }

    /// <summary>
    /// Calls State_Message on the current state, where Message is the name of the calling method; the
    /// argument is passed when that method takes one.
    /// </summary>
    protected void SendStateMessage(object argument = null, [CallerMemberName] string message = null)
    {
        InvokeStateMethod(message, argument);
    }

    private object InvokeStateMethod(string suffix, object argument)
    {
        MethodInfo method = FindStateMethod(suffix);
        if (method == null)
        {
            return null;
        }
        object[] arguments = method.GetParameters().Length == 0 ? null : new object[] { argument };
        return method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, arguments, null);
    }

    private MethodInfo FindStateMethod(string suffix)
    {
        if (state == null)
        {
            return null;
        }
        string name = state + "_" + suffix;
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (System.Type type = GetType(); type != typeof(StateMachineBehaviourEx); type = type.BaseType)
        {
            MethodInfo method = type.GetMethod(name, flags);
            if (method != null)
            {
                return method;
            }
        }
        return null;
    }
}
