// Stand-in for MonsterLove.StateMachine's StateBehaviour (the old component variant): Initialize<T>() binds each value
// of the enum T to the subclass's `<Value>_Enter` (void, or IEnumerator run as a coroutine), `<Value>_Update` and
// `<Value>_Exit`/`<Value>_Finally` methods by name; ChangeState switches states; the current state's _Update runs
// from this component's Update while no Enter routine is in progress.
// Safe: a change asked for while an Enter routine is running waits until that routine ends (the last one asked
// wins). Overwrite: the running Enter routine is stopped and the switch happens at once. Changing to the current
// state does nothing. On every switch the old state's _Exit and _Finally run, then the new state's _Enter (an
// IEnumerator one runs at once up to its first yield).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace MonsterLove.StateMachine
{
    public enum StateTransition { Safe, Overwrite }

    public class StateBehaviour : MonoBehaviour
    {
        sealed class StateMapping
        {
            public Enum state;
            public Action enter;
            public Func<IEnumerator> enterRoutine;
            public Action update;
            public Action exit;
            public Action finall;
        }

        // runtime state: not copied by Instantiate
        [NonSerialized] Dictionary<Enum, StateMapping> stateLookup;
        [NonSerialized] StateMapping currentState;
        [NonSerialized] StateMapping queuedState;
        [NonSerialized] bool entering;
        [NonSerialized] Coroutine runningEnter;
        [NonSerialized] int transitionId;

        protected void Initialize<T>()
        {
            Type enumType = typeof(T);
            if (!enumType.IsEnum)
                throw new ArgumentException("Initialize<T>: " + enumType.Name + " is not an enum");
            stateLookup = new Dictionary<Enum, StateMapping>();
            foreach (Enum value in Enum.GetValues(enumType))
            {
                var mapping = new StateMapping { state = value };
                string name = value.ToString();
                MethodInfo enter = FindStateMethod(name + "_Enter");
                if (enter != null && enter.ReturnType == typeof(IEnumerator))
                    mapping.enterRoutine = (Func<IEnumerator>)Delegate.CreateDelegate(typeof(Func<IEnumerator>), this, enter);
                else
                    mapping.enter = BindAction(name + "_Enter");
                mapping.update = BindAction(name + "_Update");
                mapping.exit = BindAction(name + "_Exit");
                mapping.finall = BindAction(name + "_Finally");
                stateLookup[value] = mapping;
            }
            currentState = null;
            queuedState = null;
            entering = false;
            transitionId++;
        }

        // instance methods of any access, declared on the runtime class or one of its bases (nearest first)
        MethodInfo FindStateMethod(string name)
        {
            for (Type t = GetType(); t != null && t != typeof(StateBehaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                                           null, Type.EmptyTypes, null);
                if (m != null) return m;
            }
            return null;
        }

        Action BindAction(string name)
        {
            MethodInfo m = FindStateMethod(name);
            if (m == null || m.ReturnType != typeof(void)) return null;
            return (Action)Delegate.CreateDelegate(typeof(Action), this, m);
        }

        public Enum GetState()
        {
            return currentState != null ? currentState.state : null;
        }

        protected virtual void ChangeState(Enum newState)
        {
            Change(newState, StateTransition.Safe);
        }

        protected virtual void ChangeState(Enum newState, StateTransition transition)
        {
            Change(newState, transition);
        }

        void Change(Enum newState, StateTransition transition)
        {
            if (stateLookup == null)
                throw new InvalidOperationException("States have not been configured, please call Initialize before trying to set state");
            StateMapping next;
            if (newState == null || !stateLookup.TryGetValue(newState, out next))
                throw new ArgumentException("No state with the name " + newState + " can be found. Please make sure you are called the correct type the statemachine was initialized with");
            if (currentState == next) return;

            if (transition == StateTransition.Safe && entering)
            {
                queuedState = next;
                return;
            }
            SwitchTo(next);
        }

        void SwitchTo(StateMapping next)
        {
            int id = ++transitionId;
            queuedState = null;
            if (entering)
            {
                entering = false;
                if (runningEnter != null) StopCoroutine(runningEnter);
            }
            runningEnter = null;

            StateMapping old = currentState;
            if (old != null)
            {
                if (old.exit != null) old.exit();
                if (old.finall != null) old.finall();
                if (id != transitionId) return;   // the exit handlers changed state themselves
            }
            currentState = next;
            if (next.enter != null) next.enter();
            if (next.enterRoutine == null) return;

            IEnumerator routine = next.enterRoutine();
            if (routine == null || id != transitionId) return;
            entering = true;
            Coroutine co = StartCoroutine(RunEnter(routine, id));
            if (id != transitionId) return;
            if (co == null) entering = false;      // inactive object: the routine could not start
            else if (entering) runningEnter = co;
        }

        // steps the Enter routine (the engine handles what it yields); when it ends, a queued Safe change is made
        IEnumerator RunEnter(IEnumerator routine, int id)
        {
            while (id == transitionId && routine.MoveNext())
            {
                if (id != transitionId) yield break;
                yield return routine.Current;
            }
            if (id != transitionId) yield break;
            entering = false;
            runningEnter = null;
            StateMapping queued = queuedState;
            queuedState = null;
            if (queued != null) ChangeState(queued.state);
        }

        void Update()
        {
            if (currentState != null && !entering && currentState.update != null)
                currentState.update();
        }
    }
}
