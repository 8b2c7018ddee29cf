/*
 * Passes UI selection events for one trick icon on to its button and highlight image. It also
 * raises callbacks so other code learns which trick was chosen or where an equipped trick sits.
 * onTrickIconSelect is cleared when the object is disabled, so listeners must attach it again
 * after each enable.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TrickSelected : MonoBehaviour, ISelectHandler,IDeselectHandler
{
    public string _trickId;
    public System.Action onSelect;
    public System.Action<string> onTrickIconSelect;
    public System.Action<Vector3> onEquipTrickSelect;
    public Image _lock;
    public GameObject _dot;
    public Image _selected;
    public Button _btn;
    public Image _icon;
    public Transform _Pos;

    public void OnSelect(BaseEventData data)
    {
        _btn.OnSelect(data);
        onSelect?.Invoke();
        onTrickIconSelect?.Invoke(_trickId);     
        _selected.gameObject.SetActive(true);
        // The dot is optional, and selecting hides it only when it is present.
        if (_dot != null)
        {
            if (_dot.activeSelf)
            {
                _dot.SetActive(false);
            }
        }
        
    }
    public void OnDeselect(BaseEventData data)
    {
        _btn.OnDeselect(data);
        _selected.gameObject.SetActive(false);
    }
    public void Lock()
    {
        _lock.gameObject.SetActive(true);
    }
    /// <summary>
    /// This overload hides the highlight without forwarding a deselect to the button.
    /// </summary>
    public void OnDeselect()
    {
        _selected.gameObject.SetActive(false);
    }
    public void OnEquipTrick()
    {
        onEquipTrickSelect?.Invoke(_Pos.position);
    }
    private void OnDisable()
    {
        //clear上一次的callback
        onTrickIconSelect = null;
    }
}
