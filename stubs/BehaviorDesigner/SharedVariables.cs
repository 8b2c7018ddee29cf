// Stand-in for Behavior Designer's shared variables: named values that a tree and its tasks share.
using System.Collections.Generic;
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
    public abstract class SharedVariable
    {
        public string Name { get; set; }
        // A shared variable is bound by Name to the tree's variable of that name when the tree starts.
        public bool IsShared { get; set; }
        public abstract object GetValue();
        public abstract void SetValue(object value);

        internal SharedVariable Clone() => (SharedVariable)MemberwiseClone();
    }

    public abstract class SharedVariable<T> : SharedVariable
    {
        protected T mValue;

        public T Value
        {
            get => mValue;
            set => mValue = value;
        }

        public override object GetValue() => mValue;

        /// <summary>
        /// This stub converts values: null gives default, a Component gives its GameObject, a
        /// GameObject gives its component of type T, and other values go through
        /// Convert.ChangeType; Behavior Designer's SetValue only casts to T, so such values throw
        /// there.
        /// </summary>
        public override void SetValue(object value)
        {
            if (value == null) mValue = default;
            else if (value is T same) mValue = same;
            else if (value is Component c && typeof(T) == typeof(GameObject)) mValue = (T)(object)c.gameObject;
            else if (value is GameObject g && typeof(Component).IsAssignableFrom(typeof(T))) mValue = (T)(object)g.GetComponent(typeof(T));
            else mValue = (T)System.Convert.ChangeType(value, typeof(T));
        }

        public override string ToString() => mValue == null ? "null" : mValue.ToString();
    }

    // What SetVariableValue stores under a name the tree does not declare; a task's field of that name takes it over.
    internal class LooseVariable : SharedVariable
    {
        object value;
        public override object GetValue() => value;
        public override void SetValue(object value) => this.value = value;
    }

    public class SharedBool : SharedVariable<bool>
    {
        public static implicit operator SharedBool(bool value) => new SharedBool { mValue = value };
    }

    public class SharedInt : SharedVariable<int>
    {
        public static implicit operator SharedInt(int value) => new SharedInt { mValue = value };
    }

    public class SharedFloat : SharedVariable<float>
    {
        public static implicit operator SharedFloat(float value) => new SharedFloat { mValue = value };
    }

    public class SharedString : SharedVariable<string>
    {
        public static implicit operator SharedString(string value) => new SharedString { mValue = value };
    }

    public class SharedVector3 : SharedVariable<Vector3>
    {
        public static implicit operator SharedVector3(Vector3 value) => new SharedVector3 { mValue = value };
    }

    public class SharedGameObject : SharedVariable<GameObject>
    {
        public static implicit operator SharedGameObject(GameObject value) => new SharedGameObject { mValue = value };
    }

    public class SharedTransform : SharedVariable<Transform>
    {
        public static implicit operator SharedTransform(Transform value) => new SharedTransform { mValue = value };
    }

    public class SharedGameObjectList : SharedVariable<List<GameObject>>
    {
        public static implicit operator SharedGameObjectList(List<GameObject> value) => new SharedGameObjectList { mValue = value };
    }

    public class SharedTransformList : SharedVariable<List<Transform>>
    {
        public static implicit operator SharedTransformList(List<Transform> value) => new SharedTransformList { mValue = value };
    }
}
