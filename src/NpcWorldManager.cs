/*
 * Reads and writes which scene each NPC is in, using the runtime data that NPCSystem returns. The
 * first time an empty location is read, it fills in the template's start location. The Instance
 * singleton finds or creates a persistent object, but the location methods are static and do not
 * use it.
 */
using Undying;
using UnityEngine;
using UnityEngine.SceneManagement;

public class NpcWorldManager : MonoBehaviour
{
    private static NpcWorldManager instance;

    public static NpcWorldManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<NpcWorldManager>();
                if (instance == null)
                {
                    GameObject obj = new GameObject("NpcWorldManager");
                    DontDestroyOnLoad(obj);
                    instance = obj.AddComponent<NpcWorldManager>();
                }
            }
            return instance;
        }
    }

    public static string GetNpcCurrentSceneId(string npcId)
    {
        var npc = NPCSystem.instance.GetNPC_RTDData(npcId);
        // An empty location means none has been set yet, so the template's start location is
        // written before it is returned.
        if (string.IsNullOrEmpty(npc._currentLocationLevel))
        {
            SetNpcCurrentSceneId(npcId,SingletonData.NpcTemplateDatabase.GetData(npcId)._startLocationLevel);
            return npc._currentLocationLevel;
        }
        return npc._currentLocationLevel;
    }
    
    public static void SetNpcCurrentSceneId(string npcId,string locationId)
    {
        var npc = NPCSystem.instance.GetNPC_RTDData(npcId);
        npc._currentLocationLevel = locationId;
    }

    public static void NpcDisappearTo(string npcId,string locationId)
    {
        var npc = NPCSystem.instance.GetNPC_RTDData(npcId);
        npc._currentLocationLevel = locationId;
        if (NPCSystem.instance.GetNPCController(npcId) != null)
            Destroy(NPCSystem.instance.GetNPCController(npcId).transform.parent.gameObject);
    }

    public static bool CheckNpcLocation(string npcId, string sceneId)
    {
        // Goes through GetNpcCurrentSceneId, so this check also fills in an empty location.
        var currentNpcLocation = GetNpcCurrentSceneId(npcId);
        if (currentNpcLocation == sceneId)
        {
            return true;
        }
        else
        {
            return false;
        }
    }
}
