/*
 * Sets up scene objects that play an opening animation. It scans every MonoBehaviour for an
 * IOpeningPerformance component and skips any whose name matches the ignore list. For components
 * that need animation, it asks the component to set its model, then finds a TimelineAsset by
 * matching the model name against each entry's modelId list. The asset is bound to the component
 * and assigned to its openingAnimate director. Each gap is logged, and the success message appears
 * only if no gap occurred.
 */
using System.Collections.Generic;
using UnityEngine.Timeline;
using UnityEngine;

[CreateAssetMenu(menuName = "Data/InteractTimelineDataList")]
public class InteractTimelineManager : ScriptableObject
{
    public List<InteractObj> InteractObjs;

    public List<string> ignoredInteractObjs;

    private MonoBehaviour[] monoBehaviours;

    /// <summary>
    /// 绑定身体上的Timeline
    /// </summary>
    public void BindInteractTimeline()
    {
        // Cleared by a missing model, a missing timeline mapping or a missing openingAnimate, so
        // any one failure suppresses the final success log.
        bool isSuccessed = true;
        monoBehaviours = GameObject.FindObjectsOfType<MonoBehaviour>();
        for(int i =0;i<monoBehaviours.Length;i++)
        {
            var opening = monoBehaviours[i].GetComponent<IOpeningPerformance>();
            // The ignore check is a substring test: an entry "Door" skips objects named both
            // "Door_01" and "BackDoor".
            if (opening != null&&!CheckIsIgnoredInteract(monoBehaviours[i].name))
            {
                if (opening.NeedAnimation)
                {
                    opening.SetModel();
                    if (opening.model != null)
                    {
                        opening.BindingTimeline(GetTimeline(opening.model.gameObject.name));
                    }
                    if (opening.model == null)
                    {
                        Debug.Log("Model实例为空，请手动设置交互点对应的模型,交互点名称为<color=#FF0000>" + monoBehaviours[i].name + "</color>");
                        isSuccessed = false;
                    }
                    else
                    {
                        TimelineAsset timelineAsset = GetTimeline(opening.model.name);
                        if (timelineAsset == null)
                        {
                            Debug.Log("这个交互点的model没有添加到配置文件里，model名字为：<color=#FF0000>" + opening.model.name + "</color>");
                            isSuccessed = false;
                        }
                        if (opening.openingAnimate == null)
                        {
                            Debug.Log("这个交互点没有添加Timeline预设，交互点名字为：<color=#FF0000>" + monoBehaviours[i].name + "</color>");
                            isSuccessed = false;
                        }
                        else
                        {
                            opening.openingAnimate.playableAsset = timelineAsset;
                        }
                    }
                }

            }
        }
        if(isSuccessed)
            Debug.Log("<color=#13FF00>Successed</color>");
    }
    private bool CheckIsIgnoredInteract(string name)
    {
        for(int i = 0; i < ignoredInteractObjs.Count; i++)
        {
            if (name.Contains(ignoredInteractObjs[i]))
                return true;
        }
        return false;
    }
    /// <summary>
    /// The first match wins, in list order and then modelId order, so "Zombie_A" matches an earlier
    /// entry with id "Zombie" before a later one with "Zombie_A"; returns null when nothing
    /// matches.
    /// </summary>
    public TimelineAsset GetTimeline(string modelName)
    {
        for(int i = 0; i < InteractObjs.Count; i++)
        {
            for(int j = 0;j < InteractObjs[i].modelId.Length; j++)
            {
                if (modelName.Contains(InteractObjs[i].modelId[j]))
                {
                    return InteractObjs[i].timeline;
                }
            }
        }
        return null;
    }
}
[System.Serializable]
public class InteractObj
{
    public GameObject interactPrefab;
    [TextArea]
    public string description;
    /// <summary>
    /// Being const, folderAddress is not serialized and does not appear in the inspector.
    /// </summary>
    const string folderAddress = "Assets/_GameAssets/Timelines/Actor/InteractPerformance/";
    [TextArea]
    public string folderName;
    public string[] modelId;
    public TimelineAsset timeline;
}
