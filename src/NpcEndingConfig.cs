/*
 * Asset that lists ending entries, each tying NPC ids to a task id and a translation key for the
 * ending text.
 */
using System;
using UnityEngine;

[CreateAssetMenu(menuName = "Conf/NpcEndingConfig")]
public class NpcEndingConfig : ScriptableObject
{
    [SerializeField]
    private NpcEndingData[] npcEndingDatas;

    public NpcEndingData[] NpcEndingDatas => npcEndingDatas;
}

[Serializable]
public class NpcEndingData
{
    public string[] npcId;
    public string taskId;
    public string endingContent;
}
