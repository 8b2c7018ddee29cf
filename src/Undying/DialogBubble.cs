/*
 * Places a speech bubble over a world target. SetContent fills and sizes the text, and Show plays
 * the entry animation. Each frame, Update counts down LifeTime and, while a target is set,
 * projects the target position plus offset through the main camera into moveRoot's anchors. With
 * the role UI active, a main-player or partner target snaps the bubble to that UI slot instead. A
 * one-shot action can be stored and fired through DoAction, and DialogueContent returns a random
 * line from a list.
 */
using System;
using System.Collections.Generic;
using UnityAtomsCustom;
using UnityEngine;
using UnityEngine.UI;
using Undying.Service;
using Undying.UI;

namespace Undying
{
    public class DialogBubble : MonoBehaviour
    {
        public enum Layout
        {
            Left = 0,
            Right = 1
        }
        
        [SerializeField] private Text contentTextBackGround;
        [SerializeField] private Text contentText;

        /// <summary>
        /// SyncPosition sets both anchors of this rect to the same viewport point and zeroes its
        /// anchored position, so this is the rect that follows the target.
        /// </summary>
        [SerializeField] public RectTransform moveRoot; //规定移动区域

        [SerializeField] private Animator animator;

        [SerializeField] private CameraVariable mainCamera;

        public float LifeTime { get; private set; }
        private Transform target;

        private string originContent;

        [SerializeField] private float lineHeight = 45f;
        private Vector3 offset = new Vector3(0f, 1.5f, 0f);

        public Vector3 ViewPos { get; set; }

        private Action _action;

        private MaskableGraphic[] elements = new MaskableGraphic[0];

        public Layout layout;
        
        private CanvasScaler _scaler;
        private RectTransform rectTrans;
        private RectTransform textBackRectTrans;
        private void Awake()
        {
            rectTrans = GetComponent<RectTransform>();
            textBackRectTrans = contentTextBackGround.GetComponent<RectTransform>();
        }

        private void Start()
        {
            GetAllChild();
        }

        private void Update()
        {
            LifeTime -= Time.deltaTime;

            if (target != null)
            {
                SyncPosition(target.transform.position, offset);
            }
        }

        private void OnEnable()
        {
            if (LifeTime > 0f)
            {
                Show();
            }
        }

        private void GetAllChild()
        {
            elements = GetComponentsInChildren<MaskableGraphic>();
        }

        /// <summary>
        /// Keeps each graphic's RGB and sets only alpha: 0.7 when show is true, otherwise 0. This
        /// has no effect until Start has collected the child graphics.
        /// </summary>
        public void SetBublleAlpha(bool show)
        {
            for (int i = 0; i < elements.Length; i++)
            {
                elements[i].color = new Color(elements[i].color.r, elements[i].color.g, elements[i].color.b,
                    show == true ? 0.7f : 0f);
            }
        }

        public void SetTrackTarget(Transform worldTarget)
        {
            target = worldTarget;
        }

        public void SetWorldOffset(Vector3 worldOffset)
        {
            offset = worldOffset;
        }

        public void SetAction(Action action)
        {
            _action = action;
        }

        /// <summary>
        /// Runs the stored action at most once. It is cleared after the call, so a second DoAction
        /// does nothing until SetAction is called again.
        /// </summary>
        public void DoAction()
        {
            if (_action != null)
            {
                _action();
                _action = null;
            }
        }

        /// <summary>
        /// Lays out the text with the background Text's generator at the background's current size,
        /// then sets the background height to lineCount times lineHeight. With the default 45,
        /// three lines give a background 135 units tall.
        /// </summary>
        public void SetContent(string content)
        {
            originContent = contentTextBackGround.text = contentText.text = content;
            var generater = contentTextBackGround.cachedTextGenerator;
            generater.Populate(originContent, contentTextBackGround.GetGenerationSettings(textBackRectTrans.sizeDelta));
            var size = generater.lineCount * lineHeight;
            textBackRectTrans.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size);
        }

        public void Show()
        {
            if (target != null)
            {
                SyncPosition(target.transform.position, offset);
            }

            animator.transform.localScale = Vector3.zero;
            animator.Play("Show");
        }

        public void Hide()
        {
            animator.Play("Hide");
        }

        public void SyncPosition(Vector3 worldPosition, Vector3 offsetArg)
        {
            if (mainCamera == null || mainCamera.Value == null)
                return;
            
            // In role UI mode a main-player or partner target is placed on its UI slot and the
            // world projection below is skipped. Other targets still fall through to the
            // projection.
            if (UIService.RoleUIActive())
            {
                if (target.TryGetComponent(out IMainPlayer mainPlayer))
                {
                    RectTransform rect = UIService.GetRoleUIMainPlayerRect();
                    this.transform.GetComponent<RectTransform>().transform.position = rect.position;
                    return;
                }

                if (target.TryGetComponent(out IPartner partner))
                {
                    RectTransform rect = UIService.GetRoleUIPartnerRect();
                    this.transform.GetComponent<RectTransform>().transform.position = rect.position;
                    return;
                }
            }
            
            // Viewport coordinates run from 0 to 1 across the screen, so a target at screen center
            // anchors moveRoot at the middle of its parent.
            Vector3 anchoredPosition = mainCamera.Value.WorldToViewportPoint(worldPosition + offsetArg);
            ViewPos = anchoredPosition;

            moveRoot.anchorMin = new Vector2(anchoredPosition.x, anchoredPosition.y);
            moveRoot.anchorMax = new Vector2(anchoredPosition.x, anchoredPosition.y);
            moveRoot.anchoredPosition = Vector3.zero;
        }

        public void SetLifeTime(float value)
        {
            LifeTime = value;
        }

        public Transform GetTarget()
        {
            return target;
        }

        public string GetContent()
        {
            return originContent;
        }
    }

    [System.Serializable]
    public class DialogueContent
    {
        //随机内容组
        public List<string> randomTerms = new List<string>();
        
        /// <summary>
        /// Random.Range with int arguments excludes the upper bound, so the index runs from 0 to
        /// Count-1. An empty list gives index 0, and the lookup throws.
        /// </summary>
        public string GetRandomTerm()
        {
            var index = UnityEngine.Random.Range(0, randomTerms.Count);
            return randomTerms[index];
        }
    }
}
