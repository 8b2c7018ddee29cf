/*
 * Moves this HUD element to follow the partner character on screen, keeps it inside the canvas's
 * reference area, and hides the bubble after a set time. Start looks up the partner and reads the
 * reference resolution from the CanvasScaler two levels up. Update adds to the timer and moves
 * this object to the partner's projected position each frame. Once the timer passes duration, it
 * calls Hide every frame.
 */
namespace Undying
{
    using System;
    using System.Collections.Generic;
    using Undying.GameCharacter;
    using Undying.Service;
    using UnityEngine;
    using UnityEngine.UI;

    public class HUD_NeedBubble : HUDBase
    {
        [SerializeField]
        private Transform bubbleRoot;
        private Transform trackTarget;
        //lowhp
        [SerializeField]
        private Image[] lowHpIcon;
        //hunger
        [SerializeField]
        private Image[] hungerIcon;
        //thirsty
        [SerializeField]
        private Image[] thirstyIcon;
        //sick
        [SerializeField]
        private Image[] sickIcon;

        [SerializeField]
        private List<Transform> layout1;

        [SerializeField]
        private List<Transform> layout2;

        [SerializeField]
        private List<Transform> layout3;

        [SerializeField]
        private List<Transform> layout4;

        /// <summary>
        /// Seconds before Update hides the bubble; SetDuration can change it.
        /// </summary>
        private float duration = 3;

        [Serializable]
        public class Layout
        {
            List<Transform> anchors;
        }

        [SerializeField]
        private Vector3 worldOffset = new Vector3(0, 1.5f, 0);

        [SerializeField]
        private Vector2 screenOffset = new Vector2(0, 0);



        float resolutionX;
        float resolutionY;

        float timer;

        private void Awake()
        {
            // The bubble starts hidden.
            bubbleRoot.gameObject.SetActive(false);
        }
        private void Start()
        {
            IPartner partner = CharacterService.GetPartnerPlayer();
            if (partner == null)
            {
                // With no partner, trackTarget stays null and Update never runs past its first
                // check.
                return;
            }
            trackTarget = partner.GetTransform();

            // The CanvasScaler must sit on this object's grandparent. Its reference resolution
            // sets the area the bubble is kept within.
            CanvasScaler scaler = transform.parent.parent.GetComponent<CanvasScaler>();
            resolutionX = scaler.referenceResolution.x;
            resolutionY = scaler.referenceResolution.y;
        }

        // Update is called once per frame
        void Update()
        {
            if (trackTarget == null)
            {
                return;
            }
            timer += Time.deltaTime;
            SyncPosition(trackTarget.transform.position, worldOffset);
            if (timer > duration)
            {
                Hide();
            }
        }

        public void SetDuration(float value)
        {
            duration = value;
        }

        public void SetScale(Vector3 scale)
        {
            bubbleRoot.localScale = scale;
        }
        public void Hide()
        {
            bubbleRoot.gameObject.SetActive(false);
        }
        private void HideAllIcon()
        {
            // Expects each of the four icon arrays to hold at least three images.
            for (int i = 0; i < 3; i++)
            {
                lowHpIcon[i].gameObject.SetActive(false);
                hungerIcon[i].gameObject.SetActive(false);
                thirstyIcon[i].gameObject.SetActive(false);
                sickIcon[i].gameObject.SetActive(false);
            }
        }
        // UI跟随3d物体
        private void SyncPosition(Vector3 worldPosition, Vector3 offset)
        {
            // Half the reference width and height: the furthest the bubble may sit from the center
            // on each axis.
            float screenLeft = resolutionX / 2;
            float screenBottom = resolutionY / 2;
            Vector3 targetUIPosition = Vector3.zero;

            targetUIPosition = (Vector2)UIService.WorldToUIPoint(worldPosition + offset) + screenOffset;

            float upRatio = targetUIPosition.y / targetUIPosition.magnitude;
            float rightRatio = targetUIPosition.x / targetUIPosition.magnitude;

            // Dividing each half-extent by the direction's cosine gives the distance along that
            // direction to the matching edge, and the smaller one lies on the rectangle's border.
            // For example, with 1920x1080, a point at (1200, 300) has length about 1236.9,
            // distanceX about 989.6 and distanceY about 2226.7, so it is pulled back to (960, 240)
            // on the right edge.
            float distanceX = Mathf.Abs(screenLeft / rightRatio);
            float distanceY = Mathf.Abs(screenBottom / upRatio);
            float distance = Mathf.Min(distanceX, distanceY);

            if (targetUIPosition.magnitude > distance)
            {
                targetUIPosition = targetUIPosition.normalized * distance;
            }

            transform.localPosition = targetUIPosition;

        }

        List<Transform> GetLayout(int count)
        {
            // Counts 1 to 3 pick their own layout; 4 and any other count, including 0, use
            // layout4.
            switch (count)
            {
                case 1:
                    return layout1;
                case 2:
                    return layout2;
                case 3:
                    return layout3;
                case 4:
                    return layout4;
                default:
                    return layout4;
            }
        }
    }
}
