// Stand-in for Unity Atoms' base atoms (UnityAtoms.BaseAtoms): the concrete events, variables, constants, references, pairs and lists the game uses.
using System;
using UnityEngine;

namespace UnityAtoms.BaseAtoms
{
    [Serializable]
    public struct StringPair
    {
        [SerializeField] string _item1;
        [SerializeField] string _item2;

        public string Item1 { get => _item1; set => _item1 = value; }
        public string Item2 { get => _item2; set => _item2 = value; }
    }

    [Serializable]
    public struct GameObjectPair
    {
        [SerializeField] GameObject _item1;
        [SerializeField] GameObject _item2;

        public GameObjectPair(GameObject item1, GameObject item2)
        {
            _item1 = item1;
            _item2 = item2;
        }

        public GameObject Item1 { get => _item1; set => _item1 = value; }
        public GameObject Item2 { get => _item2; set => _item2 = value; }
    }

    public class VoidEvent : AtomEvent<Void>
    {
        public void Raise() => Raise(new Void());
    }

    [Serializable]
    public class VoidBaseEventReference : AtomEventReference<Void, VoidEvent>
    {
    }

    public class BoolEvent : AtomEvent<bool> { }
    public class BoolVariable : AtomVariable<bool, BoolEvent> { }

    [Serializable]
    public class BoolReference : AtomReference<bool, BoolVariable>
    {
    }

    public class IntEvent : AtomEvent<int> { }
    public class IntVariable : AtomVariable<int, IntEvent> { }
    public class IntConstant : AtomConstant<int> { }

    [Serializable]
    public class IntReference : AtomReference<int, IntVariable>
    {
    }

    public class FloatEvent : AtomEvent<float> { }
    public class FloatVariable : AtomVariable<float, FloatEvent> { }
    public class FloatConstant : AtomConstant<float> { }

    [Serializable]
    public class FloatReference : AtomReference<float, FloatVariable>
    {
    }

    public class StringEvent : AtomEvent<string> { }
    public class StringVariable : AtomVariable<string, StringEvent> { }
    public class StringConstant : AtomConstant<string> { }
    public class StringValueList : AtomValueList<string> { }

    [Serializable]
    public class StringReference : AtomReference<string, StringVariable>
    {
    }

    public class StringPairEvent : AtomEvent<StringPair> { }

    [Serializable]
    public class StringPairEventReference : AtomEventReference<StringPair, StringPairEvent> { }

    public class GameObjectEvent : AtomEvent<GameObject> { }
    public class GameObjectVariable : AtomVariable<GameObject, GameObjectEvent> { }
    public class GameObjectPairEvent : AtomEvent<GameObjectPair> { }

    [Serializable]
    public class GameObjectPairEventReference : AtomEventReference<GameObjectPair, GameObjectPairEvent> { }

    public class TransformEvent : AtomEvent<Transform> { }
    public class TransformVariable : AtomVariable<Transform, TransformEvent> { }
}
