// Plain stand-in for Unity's UnityEngine.Events (not the real engine): UnityAction delegates and
// UnityEvent. The listeners are readable so the host can see which method a button calls, and
// Instantiate copies them (remapped into the clone), like listeners set in Unity's inspector.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class UnityEvent
    {
        // Each listener is a UnityAction, or a UnityAction<T> with its bound argument at the same
        // index. Created lazily: a clone made without running constructors still works.
        private List<Delegate> calls;
        private List<object> args;

        private List<Delegate> Calls { get { return calls ?? (calls = new List<Delegate>()); } }
        private List<object> Args { get { return args ?? (args = new List<object>()); } }

        /// <summary>Host: the listeners in the order they were added; Target and Method name the
        /// component and method each one calls.</summary>
        public IReadOnlyList<Delegate> Listeners { get { return Calls; } }

        /// <summary>Host: each listener's bound argument (null when it takes none).</summary>
        public IReadOnlyList<object> Arguments { get { return Args; } }

        public void AddListener(UnityAction call)
        {
            Calls.Add(call);
            Args.Add(null);
        }

        /// <summary>Host: binds a method with a fixed argument, like a button set up in Unity's
        /// inspector to pass an object.</summary>
        public void AddListener<T>(UnityAction<T> call, T argument)
        {
            Calls.Add(call);
            Args.Add(argument);
        }

        public void RemoveListener(UnityAction call)
        {
            int i = Calls.IndexOf(call);
            if (i >= 0)
            {
                calls.RemoveAt(i);
                Args.RemoveAt(i);
            }
        }

        public void RemoveAllListeners()
        {
            Calls.Clear();
            Args.Clear();
        }

        public void Invoke()
        {
            Delegate[] list = Calls.ToArray();
            object[] values = Args.ToArray();
            for (int i = 0; i < list.Length; i++)
            {
                if (list[i] is UnityAction action)
                {
                    action();
                    continue;
                }
                try
                {
                    list[i].DynamicInvoke(values[i]);
                }
                catch (TargetInvocationException e)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        private List<UnityAction<T0>> calls;

        private List<UnityAction<T0>> Calls { get { return calls ?? (calls = new List<UnityAction<T0>>()); } }

        public IReadOnlyList<UnityAction<T0>> Listeners { get { return Calls; } }

        public void AddListener(UnityAction<T0> call)
        {
            Calls.Add(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            Calls.Remove(call);
        }

        public void RemoveAllListeners()
        {
            Calls.Clear();
        }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in Calls.ToArray())
            {
                call(arg0);
            }
        }
    }
}
