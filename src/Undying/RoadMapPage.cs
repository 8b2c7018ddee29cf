/*
 * Shows a scrollable road map. On open it plays the animation, sets the scrollbar to 1 and, when a
 * start node is set, tweens the scrollbar to that node's depth in the content. Arrow keys and the
 * mouse wheel both go through OnNavigateButton, which tweens the value by a fixed step, clamped to
 * 0..1. The arrow image shows only while the value is above 0. The wheel handler is subscribed in
 * OnInit and removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;
using MiniUI;
using DG.Tweening;
using Undying.Service;
using UnityEngine.InputSystem;

namespace Undying
{
	public class RoadMapPage : UIPage
	{
		[SerializeField]
		private Animator _animator;
		[SerializeField]
		private Scrollbar _scrollBar;
		[SerializeField]
		private RectTransform _content;
		[SerializeField]
		private Image _arrow;
		[SerializeField]
		private Transform _initPosition;
		[SerializeField]
		private float _updownKeyScrollSpeed = 0.05f;

		public override void OnInit()
		{
			InputService.PlayerInput.UI.ScrollWheel.performed += OnScrowWheel;
			_scrollBar.onValueChanged.AddListener(OnScrollViewChanged);
		}

		void OnDestroy()
		{
			// Guards against the input wrapper being null when the page is destroyed.
			if (InputService.PlayerInput != null)
			{
				InputService.PlayerInput.UI.ScrollWheel.performed -= OnScrowWheel;
			}
		}

		public override void OnOpen()
		{
			_animator?.Play("open");
			//滚动到底端
			_scrollBar.value = 1;
			if (_initPosition != null)
			{
				AutoScrollToNode(_initPosition); 
			}
		}

		public void OnOpenAnimationFinish()
		{
			IsOpened = true;
		}

		private void OnScrollViewChanged(float value)
		{
			// The arrow hides when the scrollbar reaches 0.
			_arrow.enabled = value > 0;
		}

		public override void OnNavigateButton(int dirx, int diry)
		{
			if (diry != 0)
			{
				var scrollValue = _scrollBar.value;
				// With value 0.5, speed 0.05 and diry 1 the target is 0.45; with diry -1 it is
				// 0.55.
				scrollValue = scrollValue - diry * _updownKeyScrollSpeed;
				scrollValue = Mathf.Clamp(scrollValue, -0, 1);
				// SetUpdate(true) runs the tween on unscaled time, so it still moves while the
				// game's time scale is 0.
				DOTween.To(() => _scrollBar.value, x => _scrollBar.value = x, scrollValue, 0.5f).SetUpdate(true).Play();
			}
		}

		private void AutoScrollToNode(Transform node)
		{
			var nodePosition = _content.InverseTransformPoint(node.position);
			// Converts the node's depth into a scrollbar value. For example, nodePosition.y = -300
			// in content 1200 high gives 1 - 300/1200 = 0.75.
			var scrollValue = 1 - Mathf.Abs(nodePosition.y) / _content.rect.height;
			scrollValue = Mathf.Clamp(scrollValue, 0, 1);
			DOTween.To(() => _scrollBar.value, x => _scrollBar.value = x, scrollValue, 0.5f).SetUpdate(true).Play();
		}

		public override void OnCancelButton()
		{
			Close();
		}

		void OnScrowWheel(InputAction.CallbackContext context)
		{
			var value = InputService.PlayerInput.UI.ScrollWheel.ReadValue<Vector2>();
			// The cast truncates, so a wheel y below 1 in size is ignored; scrolling up gives diry
			// -1, which raises the value.
			if ((int)value.y != 0)
			{
				OnNavigateButton(0, value.y > 0 ? -1 : 1);
			}
		}
	}
}
