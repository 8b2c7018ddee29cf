/*
 * Keeps a name-keyed table of event-data GameObjects under this component and reads or writes Bolt
 * object variables on them. OnEnable publishes the component through the static Instance, and the
 * table is built lazily by the first GetData or SetData call. Reads check the object's own
 * variables first and then those of its first child, which acts as the default layer. Writing an
 * unknown name creates a new object from the prefab at DataPrefabPath and adds it to the table.
 */
using System;
using System.Collections.Generic;
using SF;
using UnityEngine;

namespace Undying
{
public class DataRootInEvent : MonoBehaviour
{
    private static DataRootInEvent instance;
    private Dictionary<string,GameObject> DataDic;
    private string DataPrefabPath = "Assets/_GameAssets/Groups/Dungeon/Prefabs/EventData_Prefab.prefab";

    public static DataRootInEvent Instance => instance;

    private bool isInited = false;
    public bool IsInited => isInited;
    void OnEnable()
    {
        // Reassigned on every enable, so the most recently enabled component is the one Instance
        // returns.
        instance = this;
    }

    /// <summary>
    /// Keys are GameObject names, so when two DataInEvent children share a name the later one in
    /// the GetComponentsInChildren order replaces the earlier one.
    /// </summary>
    void Init()
    {
        DataDic = new Dictionary<string, GameObject>();
        DataInEvent[] datas = GetComponentsInChildren<DataInEvent>();
        foreach (var data in datas)
        {
            DataDic[data.gameObject.name] = data.gameObject;
        }
        isInited = true;
    }

    private GameObject customData;
    private GameObject defaultData;
    /// <summary>
    /// Lookup order is the named object, then its first child; e.g. a variable defined only on the
    /// child is still found. Returns null when the name is unknown or neither layer defines the
    /// variable. The object must have at least one child, or GetChild(0) throws.
    /// </summary>
    public object GetData(string dataName,string variableName)
    {
        if(DataDic==null)
            Init();
        if (DataDic.ContainsKey(dataName))
        {
            customData = DataDic[dataName];
            if (Bolt.Variables.Object(customData).IsDefined(variableName))
            {
                return Bolt.Variables.Object(customData).Get(variableName);
            }
            
            defaultData = DataDic[dataName].transform.GetChild(0).gameObject;
            if (Bolt.Variables.Object(defaultData).IsDefined(variableName))
            {
                return Bolt.Variables.Object(defaultData).Get(variableName);
            }
        }
        return null;
    }

    /// <summary>
    /// For an existing entry the new value always goes to the object itself, but goes to the
    /// default child only if the child lacks the variable, so the child keeps the first value
    /// written. A new entry gets the value on both layers.
    /// </summary>
    public void SetData(string dataName,string variableName,object value)
    {
        if(DataDic==null)
            Init();
        if (DataDic.ContainsKey(dataName))
        {
            customData = DataDic[dataName];
            Bolt.Variables.Object(customData).Set(variableName,value);
            defaultData = DataDic[dataName].transform.GetChild(0).gameObject;
            if (!Bolt.Variables.Object(defaultData).IsDefined(variableName))
            {
                Bolt.Variables.Object(defaultData).Set(variableName, value);
            }
        }
        else
        {
            GameObject data = CreateEventData(dataName);
            // The key is data.name, which CreateEventData has just set to dataName, so the lookup
            // on the next line finds this object.
            DataDic[data.name] = data;
            
            customData = DataDic[dataName];
            Bolt.Variables.Object(customData).Set(variableName,value);
            defaultData = DataDic[dataName].transform.GetChild(0).gameObject;
            Bolt.Variables.Object(defaultData).Set(variableName, value);
        }
    }

    private GameObject CreateEventData(string dataName)
    {
        GameObject data = SF.PureSingleton<SAssetsManager>.Instance.Instantiate(DataPrefabPath, transform);
        data.name = dataName;
        return data;
    }
}
}
