/*
 * Queues on-screen inform messages and hands them out one at a time. OnLoad builds prototype,
 * cooldown and last-pop tables from dataSource and installs this system's methods into the
 * UIService delegates. Each request is translated, formatted with its args, optionally given an
 * Addressables sprite, and pushed into a priority heap ordered by InformCompare, unless its type
 * was popped within its cooldown. PopInform also holds back the top entry until that type's
 * cooldown has passed since the last pop of any type.
 */
using System.Collections.Generic;
using System.Linq;
using Undying.GameSystem;
using SF;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

using Undying.Service;
using Debug = UnityEngine.Debug;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Systems/Inform System")]
    public class InformSystem : GameSystemBase
    {
        public static InformSystem Instance;
        
        [Header("属性配置")]
        [SerializeField]
        private SDataList dataSource;
        [SerializeField]
        public float lifeTime;
        /// <summary>
        /// CDs holds the cooldown in seconds for each informType; lastTimes holds the Time.time at
        /// which that type was last popped.
        /// </summary>
        private Dictionary<string, float> CDs;
        private Dictionary<string, float> lastTimes;
        private float lastPopTime;

        //使用大根堆排序
        private PriorityQueue<InformData> informs;
        /// <summary>
        /// Prototypes are keyed by informType, and the same keys are used in CDs and lastTimes.
        /// </summary>
        private Dictionary<string, InformDataPrototype> prototypes;
        string defaultSprite = "Assets/_GameAssets/arts/sprites/ui/hud/InformTipDefaultSprite.png";
        /// <summary>
        /// This counter is stamped onto each new InformData and is reset only in OnLoad.
        /// </summary>
        int id = 0;
        /// <summary>
        /// These Buff types are excluded from the sprite background that PushInform gives to other
        /// types containing "Buff".
        /// </summary>
        string[] _notShowBackgroundInforms = new string[]
        {
            "BuffCauseAttributeChange_HP_UpperLimit_Recover",
            "BuffCauseAttributeChange_Hunger_UpperLimit_Recover",
            "BuffCauseAttributeChange_Thirsty_UpperLimit_Recover",
            "BuffCauseAttributeChange_Atk_Recover",
            "BuffCauseAttributeChange_MoveSpeed_Recover",
            "BuffCauseSymptoms_LastTime_Frozen",
            "BuffCauseSymptoms_LastTime_Unfrozen",
        };

        protected override void OnLoad()
        {
            // Instance is set before anything can push, because WrapInform and ShowInformCustom
            // push through InformSystem.Instance.
            Instance = this;
            RegisterImpl();
            prototypes = new Dictionary<string, InformDataPrototype>();
            lastTimes = new Dictionary<string, float>();
            CDs = new Dictionary<string, float>();

            for (int i = 0; i < dataSource.Count; ++i)
            {
                InformDataPrototype prototype = dataSource.Get<InformDataPrototype>(i);
                if (prototype != null)
                {
                    // Dictionary.Add throws on a duplicate informType, so each prototype type in
                    // dataSource must be unique.
                    prototypes.Add(prototype.informType, prototype);
                    CDs.Add(prototype.informType, prototype.cd);
                    // Starting at -cd lets the first push go through: at Time.time 0 with a cd of
                    // 2, 0 - (-2) = 2 is not below 2.
                    lastTimes.Add(prototype.informType, -prototype.cd);
                }
            }

            // An existing queue survives a reload with its entries, while the id counter restarts
            // at 0.
            if (informs == null) informs = new PriorityQueue<InformData>(new InformCompare());
            id = 0;
            // Starting at MinValue makes Time.time - lastPopTime huge, so the first pop is never
            // held back.
            lastPopTime = float.MinValue;
        }

        private void RegisterImpl()
        {
            // UIService callers reach this system only through these delegates.
            UIService.ShowInformImpl = ShowInform;
            UIService.ShowInformWithSpriteImpl = ShowInformWithSprite;
            UIService.ShowInformCustomImpl = ShowInformCustom;
            UIService.ShowCodyAbilityNotLearnInformImpl = WrapCodyAbilityNotLearn;
            UIService.ClearInformQueueImpl = ClearInformQueue;
        }

        private bool WrapCodyAbilityNotLearn(string skillId)
        {
            // The translated skill name fills the first placeholder of the "NoSkillTip" text.
            string skillName = LanguageService.GetTranslation(skillId);
            return WrapInform("NoSkillTip", new object[] { skillName });
        }
        
        

        private void ShowInform(string informType, object[] args)
        {
            WrapInform(informType, args);
        }
        
        private void ShowInformWithSprite(string informType, object[] args, Sprite icon)
        {
            // Unlike the public WrapInform, this uses the given icon and skips the Addressables
            // sprite load.
            if (!prototypes.ContainsKey(informType))
            {
                Debug.LogError("未找到InformType:" + informType);
                return;
            }
            InformDataPrototype prototype = prototypes[informType];
            WrapInform(informType, args, prototype, icon);
        }
        
        public bool WrapInform(string informType, object[] args)
        {
            if (!prototypes.ContainsKey(informType))
            {
                Debug.LogError("未找到InformType:" + informType);
                return false;
            }

            InformDataPrototype prototype = prototypes[informType];

            string path = prototype.spritePath;
            Sprite iconSprite = null;

            if (!string.IsNullOrEmpty(path))
            {
                try
                {
                    // WaitForCompletion blocks until the sprite is loaded; if loading throws, the
                    // error is logged and the inform is still pushed without an icon.
                    AsyncOperationHandle<Sprite> spriteHandle = Addressables.LoadAssetAsync<Sprite>($"InformSprites/{path}.png");
                    iconSprite = spriteHandle.WaitForCompletion();
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
            }

            return WrapInform(informType, args, prototype, iconSprite);
        }

        private bool WrapInform(string informType, object[] args, InformDataPrototype p, Sprite iconSprite)
        {
            // id++ is post-increment, so the first inform after OnLoad gets id 0.
            var inform = new InformData
            {
                id = id ++,
                informType = informType,
                des = LanguageService.GetTranslation(p.desTerm),
                priority = p.priority,
                sprite = iconSprite,
            };


            // Formatting runs only when args are present, so templates without args keep any
            // braces as literal text. For example, "{0} gained" with ["Sword"] becomes "Sword
            // gained".
            if (args != null && args.Length > 0)
                inform.des = string.Format(inform.des, args);
            // The result is false when PushInform rejects the inform because of its cooldown.
            return InformSystem.Instance.PushInform(inform);
        }
        
        private void ShowInformCustom(string informType, string content)
        {
            // Custom content skips translation and uses priority 1 with no sprite. A non-empty
            // informType must still be a loaded prototype type, because PushInform indexes
            // lastTimes and CDs with it.
            var inform = new InformData
            {
                id = id++,
                informType = informType,
                des = content,
                priority = 1,
                sprite = null
            };
            
            InformSystem.Instance.PushInform(inform);
        }

        public bool PopInform(out InformData inform)
        {
            if (informs == null)
            {
                inform = InformData.NULL;
                return false;
            }

            if (informs.Count == 0)
            {
                inform = InformData.NULL;
                return false;
            }

            
            //防止连续弹出导致信息下沉
            if (!string.IsNullOrEmpty(informs.Top().informType)
                && Time.time - lastPopTime < CDs[informs.Top().informType])
            {
                // The top entry is held back. For example, with a cooldown of 2 and the last pop
                // of any type at 10.0, a call at 11.5 gives 1.5 < 2 and returns false with the
                // entry still queued.
                inform = InformData.NULL;
                return false;
            }

            
            // Informs with an empty type update only lastPopTime, not lastTimes.
            inform = informs.Pop();
            
            if (!string.IsNullOrEmpty(inform.informType))
                lastTimes[inform.informType] = Time.time;
            lastPopTime = Time.time;
            return true;
        }

        private bool PushInform(InformData inform)
        {
            if (!string.IsNullOrEmpty(inform.informType))
            {
                // The cooldown is measured from the last pop of this type, not the last push, so
                // several pushes of one type can queue before any of them is popped.
                if (Time.time - lastTimes[inform.informType] < CDs[inform.informType]) 
                    return false;
                
                // Contains("Buff") is a substring test, so any type name with "Buff" anywhere in
                // it qualifies unless it is listed in _notShowBackgroundInforms.
                if (inform.informType.Contains("Buff") && !_notShowBackgroundInforms.Contains(inform.informType))
                    inform.useSpriteBackground = true;
            }
            informs.Push(inform);
            return true;
        }

        private void ClearInformQueue()
        {
            // Swapping in a new queue drops all pending informs but keeps the id counter and
            // cooldown timestamps.
            informs = new PriorityQueue<InformData>(new InformCompare());
        }

        private void TestInform()
        {
            // A null informType skips the cooldown checks in PushInform and is never throttled.
            PushInform(new InformData
            {
                des = "Test"
            });
        }
        
        /// <summary>
        /// A binary max-heap in an array with the largest element per the comparer at index 0. A
        /// null comparer falls back to Comparer&lt;T&gt;.Default, and the default capacity is 16.
        /// </summary>
        class PriorityQueue<T>
        {
            public PriorityQueue()
                : this(null) { }
            public PriorityQueue(int capacity)
                : this(capacity, null) { }
            public PriorityQueue(IComparer<T> comparer)
                : this(16, comparer) { }
            public PriorityQueue(int capacity, IComparer<T> comparer)
            {
                this.comparer = (comparer == null) ? Comparer<T>.Default : comparer;
                this.heap = new T[capacity];
            }
            // 增加一个元素 O(logn)
            public void Push(T v)
            {
                // When full, the array doubles, for example from 16 to 32.
                if (Count >= heap.Length) System.Array.Resize(ref heap, Count * 2);
                heap[Count] = v;
                // SiftUp receives the old Count, which is the index just written, before Count
                // grows.
                SiftUp(Count++);
            }
            // 弹出顶元素 O(logn)
            public T Pop()
            {
                var v = Top();
                // The last element moves to the root and sinks. Top throws
                // InvalidOperationException when the heap is empty, so Pop does too.
                heap[0] = heap[--Count];
                if (Count > 0) SiftDown(0);
                return v;
            }
            // 查看顶元素 O(1)
            public T Top()
            {
                if (Count > 0) return heap[0];
                throw new System.InvalidOperationException("优先队列为空");
            }
            void SiftUp(int n)
            {
                var v = heap[n];
                // The parent of index n is n/2, so index 0 has the single child 1 and each k ≥ 1
                // has children 2k and 2k+1. For example, 5 climbs to 2, then 1, then 0 while v
                // compares greater than the parent.
                for (var n2 = n / 2; n > 0 && comparer.Compare(v, heap[n2]) > 0; n = n2, n2 /= 2)
                    heap[n] = heap[n2];
                heap[n] = v;
            }
            void SiftDown(int n)
            {
                var v = heap[n];
                // Starting from n2 = 0 for the root, the first pass checks child 1 and then
                // doubles to the next level, matching the indexing SiftUp uses.
                for (var n2 = n * 2; n2 < Count; n2 *= 2)
                {
                    // The larger of the two children is chosen so that the heap order holds after
                    // the swap.
                    if (n2 + 1 < Count && comparer.Compare(heap[n2 + 1], heap[n2]) > 0) n2++;
                    // Ties stop the descent, so an equal child stays above v.
                    if (comparer.Compare(v, heap[n2]) >= 0) break;
                    heap[n] = heap[n2];
                    n = n2;
                }
                heap[n] = v;
            }
            IComparer<T> comparer;
            T[] heap;
            public int Count { get; private set; }
        }
    }
}
