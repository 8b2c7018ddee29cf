/*
 * Defines a configuration asset holding an array of talk attribute entries. Each entry pairs
 * gender, personality, state and situation strings with a canRandom flag. Every property reads and
 * writes its serialized backing field directly, so values edited in the inspector and values set
 * from code are the same data.
 */
using UnityEngine;


[CreateAssetMenu(
    fileName = "DungeonInteractBubbleConfigAsset",
    menuName = "Undying/Dungeon/DungeonInteractBubbleConfigAsset")]
public class DungeonInteractBubbleConfigAsset : ScriptableObject
{
    public TalkAttributeRelationConfig[] TalkAttributeRelationConfigs;
}

[System.Serializable]
public class TalkAttributeRelationConfig
{
    [SerializeField] private string gender;
    
    public string Gender
    {
        get { return gender;}
        set { gender = value;}
    }

    [SerializeField] private string personality;

    public string Personality
    {
        get { return personality;}
        set { personality = value;}
    }

    [SerializeField] private string state;

    public string State
    {
        get { return state;}
        set { state = value;}
    }

    [SerializeField] private string situation;

    public string Situation
    {
        get { return situation;}
        set { situation = value;}
    }

    [SerializeField] private bool canRandom;
    public bool CanRandom
    {
        get { return canRandom;}
        set { canRandom = value;}
    }
}
