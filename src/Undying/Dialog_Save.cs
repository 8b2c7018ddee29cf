/*
 * When its BaseUI delivers data, the arguments are ignored and the mini UI manager opens the
 * "Save" dialog page.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
    public class Dialog_Save : MonoBehaviour
    {
        private void Awake()
        {
            GetComponent<SF.BaseUI>()?.AddReciveDataHandler(OnReceiveData);
        }

        private void OnReceiveData(object[] args)
        {
            MiniUI.UIManager.Instance.OpenDialogPage("Save", null);
        }
    }   
}
