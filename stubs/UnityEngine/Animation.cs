// Stand-in for Unity's Animator and its controller asset: a small state table (which parameter enters which
// state, which animation-event methods a state calls and when, when it goes back to Idle). Not Unity's code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        public class State
        {
            public string name;
            // seconds until the state ends by itself; 0 keeps it until a condition leaves it
            public float length;
            public string next = "Idle";
            public readonly List<KeyValuePair<float, string>> events = new List<KeyValuePair<float, string>>();
        }

        public class Transition
        {
            public string[] from;
            public string to;
            public string trigger;
            public Func<Animator, bool> when;
        }

        public readonly Dictionary<string, State> states = new Dictionary<string, State>();
        public readonly List<Transition> transitions = new List<Transition>();

        public RuntimeAnimatorController(string name)
        {
            this.name = name;
            AddState("Idle", 0);
        }

        // a state that lasts `length` seconds (0: until left) and calls the events (time, method)
        public State AddState(string state, float length, params object[] events)
        {
            State s = new State { name = state, length = length };
            for (int i = 0; i + 1 < events.Length; i += 2)
            {
                s.events.Add(new KeyValuePair<float, string>(Convert.ToSingle(events[i]), (string)events[i + 1]));
            }
            states[state] = s;
            return s;
        }

        // a trigger that enters the state from the given states (default Idle and Move)
        public void AddTrigger(string trigger, string state, params string[] from)
        {
            transitions.Add(new Transition { trigger = trigger, to = state, from = from.Length > 0 ? from : new[] { "Idle", "Move" } });
        }

        // a condition on the parameters that enters the state from the given states (default Idle and Move)
        public void AddCondition(Func<Animator, bool> when, string state, params string[] from)
        {
            transitions.Add(new Transition { when = when, to = state, from = from.Length > 0 ? from : new[] { "Idle", "Move" } });
        }

        // a bool parameter that holds the state while it is true
        public void AddBool(string parameter, string state, params string[] from)
        {
            AddCondition(a => a.GetBool(parameter), state, from);
            AddCondition(a => !a.GetBool(parameter), "Idle", state);
        }
    }

    public struct AnimatorStateInfo
    {
        internal string state;
        public bool IsName(string name) { return state == name || state != null && name.EndsWith("." + state); }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        readonly HashSet<string> triggers = new HashSet<string>();
        string state = "Idle";
        float stateTime;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1;

        // notifies the host of each state that begins (for the match's log)
        public static Action<Animator, string> stateEntered;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { state = state };
        }

        public void SetTrigger(string name) { triggers.Add(name); }
        public void ResetTrigger(string name) { triggers.Remove(name); }
        public void SetBool(string name, bool value) { parameters[name] = value; }
        public void SetFloat(string name, float value) { parameters[name] = value; }
        public void SetInteger(string name, int value) { parameters[name] = value; }
        public bool GetBool(string name) { object v; return parameters.TryGetValue(name, out v) && (bool)v; }
        public float GetFloat(string name) { object v; return parameters.TryGetValue(name, out v) ? Convert.ToSingle(v) : 0; }
        public int GetInteger(string name) { object v; return parameters.TryGetValue(name, out v) ? Convert.ToInt32(v) : 0; }
        public bool GetTrigger(string name) { return triggers.Contains(name); }

        // goes to a state now (Play)
        public void Play(string name)
        {
            Enter(name);
        }

        void Enter(string name)
        {
            state = name;
            stateTime = 0;
            if (stateEntered != null)
            {
                stateEntered(this, name);
            }
            Fire(-1, 0);
        }

        void Fire(float from, float to)
        {
            RuntimeAnimatorController.State s;
            if (runtimeAnimatorController == null || !runtimeAnimatorController.states.TryGetValue(state, out s))
            {
                return;
            }
            string current = state;
            foreach (KeyValuePair<float, string> e in s.events.ToList())
            {
                if (e.Key > from && e.Key <= to && state == current)
                {
                    Engine.Send(gameObject, e.Value, null);
                }
            }
        }

        // one frame of the state machine: transitions, then time and the animation events it passes
        internal void Advance(float dt)
        {
            RuntimeAnimatorController c = runtimeAnimatorController;
            if (c == null || !enabled)
            {
                return;
            }
            foreach (RuntimeAnimatorController.Transition t in c.transitions)
            {
                if (t.to == state || !t.from.Contains(state) && !t.from.Contains("Any"))
                {
                    continue;
                }
                if (t.trigger != null ? triggers.Contains(t.trigger) : t.when(this))
                {
                    if (t.trigger != null)
                    {
                        triggers.Remove(t.trigger);
                    }
                    Enter(t.to);
                    return;
                }
            }
            if (speed <= 0)
            {
                return;
            }
            float before = stateTime;
            stateTime += dt * speed;
            Fire(before, stateTime);
            RuntimeAnimatorController.State s;
            if (c.states.TryGetValue(state, out s) && s.length > 0 && stateTime >= s.length && state == s.name)
            {
                Enter(s.next);
            }
        }
    }
}
