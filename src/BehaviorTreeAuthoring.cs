/*
 * On Awake, copies a serialized list of named string, GameObject or Collider values into a
 * behavior tree's variables. If no tree is assigned, it uses the one on the same object.
 * GetGameObjectVariable reads the list back by name.
 */
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

public class BehaviorTreeAuthoring : MonoBehaviour
{
    public BehaviorTree behaviorTree;
    public List<Variable> variables = new List<Variable>();

    /// <summary>
    /// Each entry maps to one tree variable; type selects which of the three value fields is
    /// passed, and the other two are ignored.
    /// </summary>
    [System.Serializable]
    public class Variable
    {
        public string name;
        public VariableType type;
        public string stringValue;
        public GameObject gameObjectValue;
        public Collider colliderValue;
    }

    public enum VariableType
    {
        String,
        GameObject,
        Collider
    }

    void Awake()
    {
        if (behaviorTree == null)
        {
            behaviorTree = GetComponent<BehaviorTree>();
        }

        if (behaviorTree == null)
        {
            return;
        }

        foreach (Variable v in variables)
        {
            behaviorTree.SetVariableValue(v.name, GetValue(v));
        }
    }

    public GameObject GetGameObjectVariable(string variableName)
    {
        foreach (Variable v in variables)
        {
            // The first entry whose name matches wins, even if its type is not GameObject; the
            // method returns null when no entry matches.
            if (v.name == variableName)
            {
                return v.gameObjectValue;
            }
        }

        return null;
    }

    private object GetValue(Variable v)
    {
        switch (v.type)
        {
            case VariableType.String: return v.stringValue;
            case VariableType.GameObject: return v.gameObjectValue;
            case VariableType.Collider: return v.colliderValue;
        }
        return null;
    }
}
