/*
 * Switches the level theme and ambient to the given ids, sets the static InMemory flag to enter
 * and triggers InMemoryStateChanged for listeners, all in OnStart.
 */
using System;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using BehaviorDesigner.Runtime;
using Undying.Service;
using UnityAtomsCustom;
using Undying.UI;
using Undying.Sound;
using Undying.Inventory;


public class EnterMemory : BehaviorDesigner.Runtime.Tasks.Action
{
    public static bool InMemory = false;
    [SerializeField] bool enter = true;
    [SerializeField] string themeId = "";
    [SerializeField] string ambientId = "";
    [SerializeField] bool exitShowHUD = false;
    TaskStatus result;

    public override void OnStart()
    {
        // result reaches Success before OnStart returns, so OnUpdate reports Success on the first
        // update.
        result = TaskStatus.Running;

        LevelThemeSystem.Instance.ChangeTheme(themeId);
        LevelThemeSystem.Instance.ChangeAmbient(ambientId);
        InMemory = enter;

        EventService.Trigger("InMemoryStateChanged");

        result = TaskStatus.Success;
    }

    public override TaskStatus OnUpdate()
    {
        return result;
    }
}
