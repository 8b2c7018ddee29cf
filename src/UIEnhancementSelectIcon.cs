/*
 * A selectable enhancement icon. It writes its name, level step and atlas sprite into both the N
 * and H variants inherited from UISymptomSelectIcon. On select, it highlights itself toward its
 * stored direction and runs the callback its owner registered.
 */
using UnityEngine;
using UnityEngine.UI;
using Undying;
using System;
using UnityEngine.EventSystems;
using SF;
using UnityEngine.ResourceManagement.AsyncOperations;

public class UIEnhancementSelectIcon : UISymptomSelectIcon, ISelectHandler, IDeselectHandler
{
    [SerializeField] public Selectable _selectable;
    public Action selectEvent = null;

    private AvailableSelectDirection dir;
    public void SetSelectionInfo(string nameTerm, int level, string key)
    {
        text_nameN.text = text_nameH.text =Language.GetTheTranslation(nameTerm);
        // Shows level and level + 1, for example "Lv.2 > 3" for level 2.
        text_timeN.text= text_timeH.text = string.Format("Lv.{0} > {1}", level, level + 1);
        string spriteName = "Sp_" + key;
        AsyncOperationHandle<Sprite> handle = PureSingleton<SAssetsManager>.Instance.LoadAsset<Sprite>("Dialog_Disassemble/Dialog_Disassemble.spriteatlas[" + spriteName + "]");
        // The sprite loads synchronously; if the handle is invalid, both images keep their
        // previous sprite.
        if (handle.IsValid())
        {
            var sprite = handle.WaitForCompletion();
            image_IconN.sprite = sprite;
            image_IconH.sprite = sprite;
        }
    }

    public void RegistryOnSelectData(Action selectEvent, AvailableSelectDirection dir)
    {
        this.selectEvent = selectEvent;
        this.dir = dir;
    }

    /// <summary>
    /// Forwards the event to the wrapped Selectable before highlighting and running the callback.
    /// </summary>
    public void OnSelect(BaseEventData data)
    {
        _selectable.OnSelect(data);

        SetHighLight(true, dir);
        selectEvent?.Invoke();
    }

    public void OnDeselect(BaseEventData data)
    {
        _selectable.OnDeselect(data);
        SetHighLight(false, AvailableSelectDirection.None);
    }
}
