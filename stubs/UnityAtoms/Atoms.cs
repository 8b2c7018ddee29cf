// Stand-in for Unity Atoms' base types (UnityAtoms): events with listeners, variables that raise Changed, constants, references, value lists.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityAtoms
{
    // The payload of an event that carries nothing.
    [Serializable]
    public struct Void
    {
    }

    public abstract class BaseAtom : ScriptableObject
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class EditorIcon : Attribute
    {
        public EditorIcon(string icon)
        {
        }
    }

    // An event asset: Raise calls every registered listener, those that take the value and those that don't.
    public class AtomEvent<T> : BaseAtom
    {
        readonly List<Action> plainListeners = new List<Action>();

        public event Action<T> OnEvent;

        public void Register(Action<T> listener) => OnEvent += listener;

        public void Unregister(Action<T> listener) => OnEvent -= listener;

        public void Register(Action listener) => plainListeners.Add(listener);

        public void Unregister(Action listener) => plainListeners.Remove(listener);

        public virtual void Raise(T item)
        {
            OnEvent?.Invoke(item);
            foreach (var l in plainListeners.ToArray()) l();
        }
    }

    // The older name of an atom event, kept by the game's own event assets.
    public class GameEvent<T> : AtomEvent<T>
    {
    }

    public abstract class AtomBaseVariable<T> : BaseAtom
    {
        [SerializeField] protected T _value;

        public virtual T Value
        {
            get => _value;
            set => _value = value;
        }

        public override string ToString() => _value?.ToString() ?? "null";
    }

    public abstract class AtomConstant<T> : AtomBaseVariable<T>
    {
    }

    // A variable asset: setting a new value raises its Changed event with it.
    public abstract class AtomVariable<T, E> : AtomBaseVariable<T> where E : AtomEvent<T>
    {
        E changed;

        public E Changed
        {
            get => changed ??= CreateInstance<E>();
            set => changed = value;
        }

        public override T Value
        {
            get => _value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value)) return;
                _value = value;
                changed?.Raise(value);
            }
        }
    }

    // A value taken either from its own constant or from a variable asset.
    [Serializable]
    public abstract class AtomReference<T, V> where V : AtomBaseVariable<T>
    {
        public bool UseConstant = true;
        public T ConstantValue;
        public V Variable;

        public T Value
        {
            get => UseConstant || Variable == null ? ConstantValue : Variable.Value;
            set
            {
                if (UseConstant || Variable == null) ConstantValue = value;
                else Variable.Value = value;
            }
        }

        public override string ToString() => Value?.ToString() ?? "null";

        public static implicit operator T(AtomReference<T, V> reference) => reference.Value;
    }

    [Serializable]
    public abstract class AtomEventReference<T, E> where E : AtomEvent<T>
    {
        [SerializeField] E _event;

        public E Event
        {
            get => _event;
            set => _event = value;
        }
    }

    // A list asset of values.
    public abstract class AtomValueList<T> : BaseAtom, IEnumerable<T>
    {
        [SerializeField] List<T> list = new List<T>();

        public List<T> List => list;
        public List<T>.Enumerator GetEnumerator() => list.GetEnumerator();
        IEnumerator<T> IEnumerable<T>.GetEnumerator() => list.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => list.GetEnumerator();
    }
}
