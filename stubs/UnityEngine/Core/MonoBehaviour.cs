// Stand-in for UnityEngine.MonoBehaviour: the life cycle messages, coroutines and Invoke on the stand-in's frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public partial class MonoBehaviour : Behaviour
    {
        internal bool started;
        bool awoken;
        bool running;
        readonly List<Coroutine> coroutines = new List<Coroutine>();

        public bool useGUILayout { get; set; } = true;

        internal bool IsRunning => running && !destroyed;

        static readonly Dictionary<(Type, string, int), MethodInfo> messages = new Dictionary<(Type, string, int), MethodInfo>();

        internal static MethodInfo FindMessage(Type type, string name, int args)
        {
            var key = (type, name, args);
            if (messages.TryGetValue(key, out var m)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args && !x.IsGenericMethodDefinition);
            }
            return messages[key] = m;
        }

        internal void CallMessage(string name, object arg = null)
        {
            var m = FindMessage(GetType(), name, 0);
            object[] args = null;
            if (m == null && arg != null)
            {
                m = FindMessage(GetType(), name, 1);
                args = new[] { arg };
            }
            if (m == null) return;
            try
            {
                var result = m.Invoke(this, args);
                if (result is IEnumerator routine && name == "Start") StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException, this);
            }
        }

        // Called when the component is added: Awake and OnEnable on an active object.
        internal void Attach()
        {
            if (!StandIn.Engine.Behaviours.Contains(this)) StandIn.Engine.Behaviours.Add(this);
            Refresh();
        }

        // Brings the running state in line with enabled and active: Awake once, then OnEnable or OnDisable.
        internal void Refresh()
        {
            if (destroyed || gameObject == null) return;
            if (!awoken && gameObject.activeInHierarchy)
            {
                awoken = true;
                CallMessage("Awake");
                if (destroyed) return;
            }
            var should = awoken && enabled && gameObject.activeInHierarchy;
            if (should == running) return;
            running = should;
            if (should)
            {
                CallMessage("OnEnable");
            }
            else
            {
                // Coroutines stop here both when only enabled turns false and when the game object
                // is deactivated. Unity keeps a disabled behaviour's coroutines running and stops
                // them only on deactivation or destruction.
                StopAllCoroutines();
                CallMessage("OnDisable");
            }
        }

        internal override void OnDestroyObject()
        {
            if (running)
            {
                running = false;
                StopAllCoroutines();
                CallMessage("OnDisable");
            }
            if (awoken) CallMessage("OnDestroy");
            StandIn.Engine.Behaviours.Remove(this);
            base.OnDestroyObject();
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine(routine, this);
            if (!isActiveAndEnabled)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return c;
            }
            coroutines.Add(c);
            c.MoveNext(false);
            if (c.done) coroutines.Remove(c);
            return c;
        }

        public Coroutine StartCoroutine(string methodName)
        {
            var m = FindMessage(GetType(), methodName, 0);
            // A name with no parameterless method leaves m null, so this line throws
            // NullReferenceException. Unity logs an error that the coroutine couldn't be started
            // instead.
            return StartCoroutine((IEnumerator)m.Invoke(this, null));
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.done = true;
            coroutines.Remove(routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var c in coroutines.Where(c => c.Routine == routine).ToList()) StopCoroutine(c);
        }

        public void StopCoroutine(string methodName)
        {
            foreach (var c in coroutines.Where(c => c.MethodName == methodName).ToList()) StopCoroutine(c);
        }

        public void StopAllCoroutines()
        {
            foreach (var c in coroutines) c.done = true;
            coroutines.Clear();
        }

        internal void StepCoroutines(bool endOfFrame)
        {
            foreach (var c in coroutines.ToArray())
            {
                if (!IsRunning) return;
                if (c.done)
                {
                    coroutines.Remove(c);
                    continue;
                }
                c.MoveNext(endOfFrame);
                if (c.done) coroutines.Remove(c);
            }
        }

        readonly List<(string method, float at, float repeat)> invokes = new List<(string, float, float)>();

        public void Invoke(string methodName, float time)
        {
            InvokeRepeating(methodName, time, -1f);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            var at = Time.time + time;
            (string method, float at, float repeat) entry = (methodName, at, repeatRate);
            invokes.Add(entry);
            void Tick()
            {
                if (destroyed || !invokes.Contains(entry))
                {
                    StandIn.Engine.OnFrame -= Tick;
                    return;
                }
                if (Time.time < entry.at || !isActiveAndEnabled) return;
                invokes.Remove(entry);
                if (entry.repeat >= 0f)
                {
                    entry.at += Mathf.Max(entry.repeat, 0.0001f);
                    invokes.Add(entry);
                }
                else
                {
                    StandIn.Engine.OnFrame -= Tick;
                }
                CallMessage(methodName);
            }
            StandIn.Engine.OnFrame += Tick;
        }

        public void CancelInvoke() => invokes.Clear();
        public void CancelInvoke(string methodName) => invokes.RemoveAll(i => i.method == methodName);
        public bool IsInvoking() => invokes.Count > 0;
        public bool IsInvoking(string methodName) => invokes.Any(i => i.method == methodName);

        public static void print(object message) => Debug.Log(message);
    }

    public class YieldInstruction
    {
    }

    public class WaitForEndOfFrame : YieldInstruction
    {
    }

    public class WaitForFixedUpdate : YieldInstruction
    {
    }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;
        public float waitTime { get; set; }

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
            until = Time.realtimeSinceStartup + time;
        }

        public override bool keepWaiting => Time.realtimeSinceStartup < until;
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset()
        {
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) => this.predicate = predicate;
        public override bool keepWaiting => predicate();
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly IEnumerator Routine;
        internal readonly string MethodName;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        readonly MonoBehaviour owner;
        internal bool done;
        float waitUntil = -1f;
        bool waitEndOfFrame;
        Coroutine waitFor;
        AsyncOperation waitOp;

        internal Coroutine(IEnumerator routine, MonoBehaviour owner)
        {
            Routine = routine;
            this.owner = owner;
            MethodName = routine?.GetType().Name.Split('>')[0].TrimStart('<');
            if (routine != null) stack.Push(routine);
            else done = true;
        }

        // Advances the routine past whatever it waits on; end-of-frame waits resume only at the end of a frame.
        internal void MoveNext(bool endOfFrame)
        {
            if (done) return;
            if (waitEndOfFrame && !endOfFrame) return;
            if (!waitEndOfFrame && endOfFrame) return;
            waitEndOfFrame = false;
            if (waitUntil >= 0f)
            {
                if (Time.time < waitUntil) return;
                waitUntil = -1f;
            }
            if (waitFor != null)
            {
                if (!waitFor.done) return;
                waitFor = null;
            }
            if (waitOp != null)
            {
                if (!waitOp.isDone) return;
                waitOp = null;
            }
            while (stack.Count > 0)
            {
                var top = stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, owner);
                    done = true;
                    return;
                }
                if (!more)
                {
                    stack.Pop();
                    continue;
                }
                switch (top.Current)
                {
                    case null:
                        return;
                    case WaitForSeconds w:
                        waitUntil = Time.time + w.seconds;
                        return;
                    case WaitForEndOfFrame _:
                        waitEndOfFrame = true;
                        return;
                    case AsyncOperation op:
                        if (!op.isDone)
                        {
                            waitOp = op;
                            return;
                        }
                        continue;
                    case Coroutine c:
                        if (!c.done)
                        {
                            waitFor = c;
                            return;
                        }
                        continue;
                    case IEnumerator nested:
                        stack.Push(nested);
                        if (nested is CustomYieldInstruction cy && cy.keepWaiting) return;
                        continue;
                    // Any other value, WaitForFixedUpdate included, resumes at the next ordinary
                    // step just as null does. Unity resumes a WaitForFixedUpdate only after the
                    // next physics step.
                    default:
                        return;
                }
            }
            done = true;
        }
    }
}
