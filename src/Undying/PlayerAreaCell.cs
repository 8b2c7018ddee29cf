/*
 * Drives one cell of the player's area: its background art, a difficulty icon, and lit, passed and
 * standing states that are switched by toggling child images. A cell either carries an item
 * through SetItemCell or is marked empty through SetEmptyCell. When lit, it shows a closed box
 * only while haveItem is true. OpenBox starts a coroutine that plays the box animation and throws
 * one icon per item unit along an arc into a landing band below the cell. It calls the per-icon
 * callback as each icon finishes and the final callback once the animation has completed.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

using SF;
using Undying.Item;

namespace Undying {
    public class PlayerAreaCell : MonoBehaviour {
        [SerializeField] private Image baseBg;
        [SerializeField] private Image lighted;
        [SerializeField] private Image easyIcon;
        [SerializeField] private Image hardIcon;
        [SerializeField] private Image Pass;
        [SerializeField] private Image cody;
        
        [SerializeField] private Transform boxNormal;
        [SerializeField] private Transform boxOpen;
        [SerializeField] private GameObject itemIconPrefab;
        [SerializeField] private Animator animate;
        /// <summary>
        /// Divides every wait and tween duration in OpenTheBox and sets the animator speed, so 1.6
        /// makes the sequence run 1.6 times faster.
        /// </summary>
        [SerializeField] private float rate = 1.6f;
        
        /// <summary>
        /// The peak height that each thrown icon reaches above the straight line from the box to
        /// its landing spot.
        /// </summary>
        [SerializeField] private float Height;

        /// <summary>
        /// The Min transforms give each landing band its y and its left x bound, and the Max
        /// transforms give its right x bound.
        /// </summary>
        [SerializeField] private Transform downRightMin;
        [SerializeField] private Transform downLeftMin;
        [SerializeField] private Transform downRightMax;
        [SerializeField] private Transform downLeftMax;
        
        public ItemInfo item;
        private Vector2Int pos;
        public float dropRate;
        public int minPressure;
        public int maxPressure;
        public CellType type;
        public bool isPassed;
        private bool isLighted;

        private Vector3 targetPos;
        private UnityEngine.Events.UnityAction callback;
        private UnityEngine.Events.UnityAction eachcallback;
        /// <summary>
        /// Cleared by OpenTheBox, so a box that has been opened no longer shows when the cell is
        /// lit again.
        /// </summary>
        [HideInInspector] public bool haveItem;

        private void Start() {
            // The integer overload of Random.Range excludes its upper bound, so the result is 0 to
            // 3 and the angle is 0, 90, 180 or 270 degrees, applied the same to all four layers.
            var randomNum = Random.Range(0, 4);
            var randomAngle = randomNum * 90;
            var quat = Quaternion.Euler(new Vector3(0, 0, randomAngle));
            baseBg.transform.localRotation = quat;
            lighted.transform.localRotation = quat;
            Pass.transform.localRotation = quat;
            cody.transform.localRotation = quat;
        }

        public void SetItemCell(ItemInfo item, Vector2Int pos, float dropRate, int minPressure, int maxPressure, CellType type) {
            this.haveItem = true;
            this.item = item;
            this.pos = pos;
            this.dropRate = dropRate;
            this.minPressure = minPressure;
            this.maxPressure = maxPressure;
            this.type = type;
            // Any CellType value other than these three leaves both difficulty icons as they are.
            switch (type) {
                case CellType.Easy:
                    hardIcon.gameObject.SetActive(false);
                    easyIcon.gameObject.SetActive(true);
                    break;
                case CellType.Empty:
                    hardIcon.gameObject.SetActive(false);
                    easyIcon.gameObject.SetActive(false);
                    break;
                case CellType.Hard:
                    hardIcon.gameObject.SetActive(true);
                    easyIcon.gameObject.SetActive(false);
                    break;
            }
        }
        
        /// <summary>
        /// Only haveItem and pos change, so item, dropRate, the pressures and the type keep
        /// whatever values they held before.
        /// </summary>
        public void SetEmptyCell(Vector2Int pos) {
            this.haveItem = false;
            this.pos = pos;
        }

        public void Passed() {
            isPassed = true;
            cody.gameObject.SetActive(false);
            Pass.gameObject.SetActive(true);
            lighted.gameObject.SetActive(false);
            hardIcon.gameObject.SetActive(false);
            easyIcon.gameObject.SetActive(false);
        }

        public void CodyStand() {
            isLighted = false;
            cody.gameObject.SetActive(true);
            Pass.gameObject.SetActive(false);
            lighted.gameObject.SetActive(false);
            hardIcon.gameObject.SetActive(false);
            easyIcon.gameObject.SetActive(false);
        }

        private void Update() {
        }

        public void Lighted() {
            // A passed cell ignores lighting, so its Pass image stays visible.
            if (!isPassed) {
                isLighted = true;
                cody.gameObject.SetActive(false);
                Pass.gameObject.SetActive(false);
                lighted.gameObject.SetActive(true);
                if (haveItem) {
                    boxNormal.gameObject.SetActive(true);
                }
            }
        }

        public void OffLight() {
            // Only a cell that Lighted has lit is reset, so a passed cell or a cell where the
            // player stands keeps its images.
            if (isLighted) {
                isLighted = false;
                cody.gameObject.SetActive(false);
                Pass.gameObject.SetActive(false);
                lighted.gameObject.SetActive(false);
                if (haveItem) {
                    boxNormal.gameObject.SetActive(false);
                }
            }
        }

        public void OpenBox(Vector3 targetPos, UnityEngine.Events.UnityAction callback, UnityEngine.Events.UnityAction eachCallback) {
            this.targetPos = targetPos;
            this.callback = callback;
            this.eachcallback = eachCallback;
            // Only the most recent coroutine is stored in openBoxCoroutine. Calling this again starts a
            // second run that shares the same callback fields.
            openBoxCoroutine = StartCoroutine("OpenTheBox");
        }

        public static Vector2 Parabola(Vector2 start, Vector2 end, float height, float t) {
            // 4h·x·(1−x) is 0 at both ends and equals h at x = 0.5. With h = 100 the icon rises
            // 100 units above the midpoint of the straight path.
            float Func(float x) => 4 * (-height * x * x + height * x);
            float FuncLiner(float x) => (end.y - start.y) * x + start.y;
        
            // x follows the straight line, while y is the straight-line y plus the arc offset.
            var startPos = Vector2.Lerp(start, end, t);
            return new Vector2(startPos.x, Func(t) + FuncLiner(t));
        }

        private Coroutine openBoxCoroutine; 
        private IEnumerator OpenTheBox() {
            boxNormal.gameObject.SetActive(true);
            haveItem = false;
            // Restarts the OpenBox state from its first frame on layer 0.
            animate.Play("OpenBox", 0, 0);
            animate.speed = rate;
            // Waits on real time, so with rate 1.6 this is 1.5 s and pausing Time.timeScale does
            // not stall it.
            yield return new WaitForSecondsRealtime(2.4f / rate);
            for (int i = 0; i < item.count; i++) {
                var itemId = $"Icon_{item.itemId}";
                var sprite = SAssetsManager.Instance.LoadAsset<Sprite>($"ItemIcon/ItemIcon.spriteatlas[{itemId}]")
                    .WaitForCompletion();
                var itemIcon = Instantiate(itemIconPrefab, boxNormal).GetComponent<Image>();
                itemIcon.sprite = sprite;
                itemIcon.gameObject.SetActive(true);
                // SetParent keeps the world position by default, so the icon starts at the box but
                // is no longer a child of boxNormal, which is hidden at the end.
                itemIcon.transform.SetParent(transform.parent.parent);
                
                var startPos = boxNormal.transform.position;
            
                float y = 0;
                float x = 0;
                // 0 picks the left band and 1 picks the right band, and the landing y is always
                // that band's Min y.
                int randomIndex = Random.Range(0, 2);
                if (randomIndex==0) {
                    y = downLeftMin.position.y;
                    x = Random.Range(downLeftMin.position.x, downLeftMax.position.x);
                }
                else if (randomIndex==1) {
                    y = downRightMin.position.y;
                    x = Random.Range(downRightMin.position.x, downRightMax.position.x);
                }
                Vector2 endPos = new Vector2(x, y);

                // The arc runs in two linear halves, t from 0 to 0.5 and then from 0.5 to 1, each
                // lasting 0.5/rate. With rate 1.6 each half takes 0.3125 s, so the arc takes 0.625
                // s.
                var seq = DOTween.Sequence();
                seq.Append(DOTween.To(value => {
                    itemIcon.transform.position = Parabola(startPos, endPos, Height, value);
                }, 0, 0.5f, 0.5f / rate).SetEase(Ease.Linear));

                seq.Insert(0,itemIcon.transform.DOScale(Vector3.one,0.5f / rate).SetUpdate(true));
                seq.Append(DOTween.To(value => {
                    itemIcon.transform.position = Parabola(startPos, endPos, Height, value);
                }, 0.5f, 1, 0.5f / rate).SetEase(Ease.Linear));

                // The start time 0.8 is not divided by rate. With rate 1.6 the shrink runs from
                // 0.8 s to 0.9875 s, so the appended callback fires only after it ends.
                seq.Insert(0.8f,itemIcon.transform.DOScale(Vector3.zero, 0.3f / rate).SetUpdate(true));
                seq.AppendCallback(() => {
                    itemIcon.gameObject.SetActive(false);
                    eachcallback?.Invoke();
                    Destroy(itemIcon.gameObject);
                });
                seq.SetUpdate(true).Play();
                // The next icon is launched 0.5/rate later, so several icons are in flight at
                // once.
                yield return new WaitForSecondsRealtime(0.5f / rate);
            }

            yield return new WaitForSecondsRealtime(1.3f / rate);
            // Waits until the OpenBox clip has played through to its end at least once.
            yield return new WaitUntil(() => animate.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1);
            
            callback?.Invoke();
            boxNormal.gameObject.SetActive(false);
            // Puts the animator back to normal speed after the sequence has set it to rate.
            animate.speed = 1;
        }
    }
}
