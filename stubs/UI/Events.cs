// Plain stand-in for Unity's UnityEngine.Events (not the real engine): the UnityAction delegate and
// UnityEvent. Instantiate copies the listeners (remapped into the clone), like listeners set in
// Unity's inspector.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public class UnityEvent
    {
        // Created lazily: a clone made without running constructors still works.
        private List<UnityAction> calls;

        private List<UnityAction> Calls { get { return calls ?? (calls = new List<UnityAction>()); } }

        public void AddListener(UnityAction call)
        {
            Calls.Add(call);
        }

        public void RemoveAllListeners()
        {
            Calls.Clear();
        }

        public void Invoke()
        {
            foreach (UnityAction call in Calls.ToArray())
            {
                call();
            }
        }
    }
}
