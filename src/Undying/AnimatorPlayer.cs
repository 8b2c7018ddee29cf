/*
 * Wraps a child Animator. Awake finds it with GetComponentInChildren, which also checks this
 * object, and may play a start state. PlayAnim sets a layer weight, crossfades to a state and
 * hands a callback to an AddAnimEventCall helper. SetAllClipCallBack is the only thing that
 * creates that helper, adding it once to the Animator's own GameObject, so it must run before
 * PlayAnim. RemoveAllEvent forwards to the helper only when it exists.
 */
using UnityEngine;

namespace Undying
{
	/// <summary>
	/// The Animator is looked up in Awake, which also plays _playAnimName there when _playOnAwake
	/// is on and the name is not empty.
	/// </summary>
	public class AnimatorPlayer : MonoBehaviour
	{
		public bool _playOnAwake = true;
		public string _playAnimName = "";

		private Animator animator;
		public Animator Animator => animator;
		private AddAnimEventCall addAnimEventCall = null;
		public GameObject axe;
		public GameObject gun;
		public GameObject hammer;

		private void Awake()
		{
			animator = GetComponentInChildren<Animator>();
			if (_playOnAwake && !string.IsNullOrEmpty(_playAnimName))
			{
				if (animator != null)
				{
					animator.Play(_playAnimName);
				}
			}
		}

		public void PlayAnim(string animName, int layer, float weight, float fadeOutTime, System.Action callback, float exitTime = 1)
		{
			animator.SetLayerWeight(layer, weight);
			animator.CrossFade(animName, 0.05f);
			this.addAnimEventCall.SetCallBack(callback);
		}
		
		public void SetAllClipCallBack()
		{
			if (this.addAnimEventCall == null)
			{
				this.addAnimEventCall = this.animator.gameObject.AddComponent<global::AddAnimEventCall>();
			}
		}
		
		public void RemoveAllEvent()
		{
			if (this.addAnimEventCall)
			{
				this.addAnimEventCall.RemoveAllEvent();
			}
		}
	}
}
