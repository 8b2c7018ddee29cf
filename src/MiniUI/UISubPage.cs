/*
 * Section inside a page that its owner shows and hides. Show and Hide toggle the object and then
 * call OnShow or OnHide; the input and cover methods are empty virtuals for subclasses.
 */
using UnityEngine;

namespace MiniUI
{

	public class UISubPage : MonoBehaviour,IUIKeyControl
	{
		/// <summary>
		/// Set by the owner; nothing in this class reads it.
		/// </summary>
		public UIPage ParentPage{set;get;}

		//ACTION
		public void Show()
		{
			this.gameObject.SetActive(true);
			OnShow();
            
		}
		public void Hide()
		{
			this.gameObject.SetActive(false);
			OnHide();
		}
        
        
        ////INTERFACE ChainAction
		#region NPUT ActionChain InventotyPage
		public virtual void OnCancelButton(){}
		public virtual void OnNavigateButton(int dirx, int diry){}
		public virtual void OnSubmitButton(){}
		public virtual void OnResetButton(){}
		public virtual void OnApplyButton(){}
		#endregion

		//CALLBACK
		public virtual void OnInit(){}
		public virtual void OnShow(){}
		public virtual void OnHide(){}
		public virtual void OnCorvered(){}
		public virtual void OnUnCorvered(){}
	}

}
