/*
 * Tracks how aware an agent is of nearby targets and runs a four-state machine (Normal, Focus,
 * Active_Search, Active_Found) from that awareness. A caller supplies the in-range SearchTarget
 * list through SetNewTargets and then calls SearchUpdate each tick. OnUpdate_FindTargets groups
 * those sources into one FocusTarget per owner transform, raises or lowers their focus values and
 * compares them with a found limit. It then builds a distance-sorted list of valid found targets
 * and switches state. Queries such as GetCurrentTarget, GetFocusPos and GetFocusPercentage read
 * what the last pass left behind, and AddAtkHatred can force the found state and pin the chased
 * user for a lock time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BehaviorDesigner.Runtime;
using UnityEngine;
using SF;
using UnityEngine.Serialization;

namespace Undying
{
	/// <summary>
	/// 搜索探测
	/// </summary>
	public class SearchDetect : MonoBehaviour
	{
		/// <summary>
		/// Only written through CurrentTarget. ToTargetDis gives -1 while it is null.
		/// </summary>
		private FocusTarget _currTarget;
		/// <summary>
		/// The cached distance is written only when the target passes the valid-found filter in
		/// OnUpdate_FindTargets, so it can be stale once the target stops qualifying.
		/// </summary>
		public float ToTargetDis => _currTarget != null ? _currTarget.tempSaveToTargetDis : -1;

		public FocusTarget CurrentTarget
		{
			get => _currTarget;
			set => _currTarget = value;
		}

		/// <summary>
		/// Subclasses override this; the base reports Unknown.
		/// </summary>
		public virtual SearchDetectorUserType GetSearcherType()
		{
			return SearchDetectorUserType.Unknown;
		}

		/// <summary>
		/// 是否允许感到目标
		/// </summary>
		private bool _canFound = true;

		/// <summary>
		/// When false, Focus never escalates and Active_Search cannot move to Active_Found.
		/// Active_Found falls back to searching once no attack lock is held.
		/// </summary>
		public bool CanFound
		{
			get => _canFound;
			set => _canFound = value;
		}

		/// <summary>
		/// Chooses how the found limit is computed each update. Distance scales
		/// _needHatePerDistance by the distance to the target; Time uses it as a flat limit.
		/// </summary>
		[SerializeField] private DetectorType _detectorType;

		/// <summary>
		/// 不合法发现目标类型
		/// </summary>
		[SerializeField]
		private SearchDetectorUserType[] notValidFoundTargetType = { SearchDetectorUserType.Unknown };

		/// <summary>
		/// 值的增长模式
		/// </summary>
		private enum DetectorType
		{
			Distance = 0, //距离检测
			Time = 1, //时间检测
		}

		[Header("Detector")] public SearchDetectFields _detectFields;

		/// <summary>
		/// 可用探测器
		/// Type1: 视觉半径
		/// Type2: 声音半径
		/// </summary>
		private SearchDetectorInfo[] _allDetectors;

		/// <summary>
		/// Returns the array reference passed to SetDetectors. It is null until then, and
		/// SearchUpdate does nothing while it is null or empty.
		/// </summary>
		public SearchDetectorInfo[] GetDetectorInfos => _allDetectors;
		/// <summary>
		/// Set to Normal in Awake. At runtime this code changes it only through SwitchState.
		/// </summary>
		[SerializeField] protected SearchDetectState currentState;

		#region Def

		/// <summary>
		/// 目标离开视野时数值变化频率 Hz
		/// </summary>
		private const float ValueUpdateStep = 5f;

		/// <summary>
		/// Replaced wholesale by SetNewTargets. Each update reads it as the current set of sources
		/// in detection range.
		/// </summary>
		[Header("List")] [SerializeField] public List<SearchTarget> list_targetsInRange = new List<SearchTarget>();

		/// <summary>
		/// FocusState列表：玩家进入视野范围，感知增长
		/// </summary>
		[SerializeField]
		private List<FocusTarget> list_focusTarget = new List<FocusTarget>();

		/// <summary>
		/// 超过目标数值的记录
		/// </summary>
		[SerializeField]
		private List<FocusTarget> list_targetOverFoundLimit = new List<FocusTarget>();

		/// <summary>
		/// 有效搜寻目标
		/// </summary>
		[SerializeField] protected List<FocusTarget> list_validFoundTargets = new List<FocusTarget>();

		/// <summary>
		/// 搜寻时间
		/// </summary>
		[Header("Timer")] private STimer timer_OverSearch = new();

		[Header("Records")] private FocusTarget currentFocusTarget;
		/// <summary>
		/// Point the agent should search toward. It is set on entering Active_Search, when a new
		/// owner appears during a search, and by GetCurrent_FoundTarget. It is cleared on Normal.
		/// </summary>
		private FocusTarget currentSearchTarget;
		/// <summary>
		/// The chased user. It is pinned by AddAtkHatred while the lock time runs; otherwise
		/// GetCurrent_FoundTarget refreshes it from the nearest valid target.
		/// </summary>
		private SearchTargetUser currentFoundTarget;

		/// <summary>
		/// 搜索倒数
		/// 大于0代表正带搜索的目标
		/// </summary>
		private float time_lockTarget;

		#endregion

		/// <summary>
		/// Stores the array reference as given; Update and SearchUpdate read it.
		/// </summary>
		public void SetDetectors(SearchDetectorInfo[] detectors)
		{
			_allDetectors = detectors;
		}

		/// <summary>
		/// 感知名单
		/// </summary>
		private HashSet<SearchTarget> _forceIncludedTarget = new();

		public HashSet<SearchTarget> ForceIncludedTarget => _forceIncludedTarget;

		/// <summary>
		/// 锁定追踪时间状态
		/// </summary>
		private bool LockTarget => time_lockTarget > 0;

		private void Awake()
		{
			currentState = SearchDetectState.Normal;
		}

		/// <summary>
		/// Draws detector shapes only while target gizmos are globally enabled. Sight draws a full
		/// circle in Active_Found and a sector of _visionView degrees otherwise. Tracking, sound
		/// and smell draw circles, with tracking keeping the default white.
		/// </summary>
		private void Update()
		{
			if (!SearchTarget.GizmosEnable) return;

			if (_allDetectors == null) return;

			foreach (var detect in _allDetectors)
			{
				var radius = detect._radius;
				var drawColor = Color.white;

				switch (detect._type)
				{
					case SearchSourceType.Sight:
						drawColor = Color.yellow;
						break;
					case SearchSourceType.Sound:
						drawColor = Color.blue;
						break;
					case SearchSourceType.Smell:
						drawColor = Color.red;
						break;
				}

				switch (detect._type)
				{
					case SearchSourceType.Sight:
						if (GetCurrentDetectState == SearchDetectState.Active_Found)
							GizmosUtils.DrawCircle(transform.position, radius, drawColor);
						else
							GizmosUtils.DrawSector(transform.position, transform.forward, radius, detect._visionView,
								drawColor);
						break;
					case SearchSourceType.Tracking:
					case SearchSourceType.Sound:
					case SearchSourceType.Smell:
						GizmosUtils.DrawCircle(transform.position, radius, drawColor);
						break;
				}
			}
		}

		#region Controller

		/// <summary>
		/// 外部调用:服务器帧刷新搜索
		/// </summary>
		/// <param name="deltaTime"></param>
		public void SearchUpdate(float deltaTime)
		{
			// An unconfigured detector skips the whole pass, including the lock countdown.
			if (_allDetectors == null) return;
			if (_allDetectors.Length == 0) return;

			// Counts the attack lock down. The value may dip below zero for one tick before it is
			// reset to 0; LockTarget is false either way.
			time_lockTarget = time_lockTarget > 0 ? time_lockTarget - deltaTime : 0.0f;

			OnUpdate_FindTargets(deltaTime);
		}

		/// <summary>
		/// 强制接收搜索名单
		/// </summary>
		/// <param name="target"></param>
		public void AddForceIncludedTarget(SearchTarget target)
		{
			// The HashSet ignores a repeated add of the same target.
			_forceIncludedTarget.Add(target);
		}

		/// <summary>
		/// 找目标Update
		/// </summary>
		/// <param name="deltaTime"></param>
		private void OnUpdate_FindTargets(float deltaTime)
		{
			// Only the Normal/Focus branch below refills this list, so it stays empty while
			// searching or chasing.
			list_targetOverFoundLimit.Clear();

			//移除Dead
			{
				// Drops entries whose bound transform has been destroyed, before anything
				// dereferences them.
				for (int i = list_focusTarget.Count - 1; i >= 0; i--)
				{
					if (list_focusTarget[i] == null || list_focusTarget[i]._bindTrans == null)
					{
						list_focusTarget.RemoveAt(i);
					}
				}
			}

			//初始赋值
			for (int i = 0; i < list_focusTarget.Count; i++)
			{
				// Every entry starts out of range. TryAddFocusTargetInRange marks back only those
				// still supplied, so the rest decay below.
				list_focusTarget[i].InRange = false;
			}

			//抽取当前在范围内的目标
			bool hasNewTarget = false;

			for (int i = 0; i < list_targetsInRange.Count; i++)
			{
				TryAddFocusTargetInRange(list_targetsInRange[i], out var _newTarget);
				// Stays true once any source has created a new FocusTarget this pass; a new source
				// on a known owner does not count.
				hasNewTarget = hasNewTarget ? true : _newTarget;
			}

			//处理Detect列表数值变化
			//处理搜索状态
			//处理发现状态
			if (currentState == SearchDetectState.Normal ||
			    currentState == SearchDetectState.Focus)
			{
				// Iterates backwards because RemoveFocusTarget can delete the current entry.
				for (int i = list_focusTarget.Count - 1; i >= 0; i--)
				{
					var target = list_focusTarget[i];

					if (target._bindTrans == null)
					{
						list_focusTarget.RemoveAt(i);
						continue;
					}

					//--数值方式
					{
						int searchTargetValueCount = target._searchTargetInfos.Count;

						for (int j = 0; j < searchTargetValueCount; j++)
						{
							var saveData = target._searchTargetInfos[j];
							var targetInfo = saveData._searchTarget.GetSearchTargetInfo;
							if (target.InRange)
							{
								// Growth per call is growValue / 5 * deltaTime * 50, i.e.
								// growValue * deltaTime * 10. With growValue 2 and deltaTime 0.02
								// that is 0.4. Every source of an in-range owner grows, not only
								// the one supplied.
								saveData._focusValue += targetInfo._growValue / ValueUpdateStep * (deltaTime * 50f);
							}
							else
							{
								// An out-of-range source loses lostingRate * deltaTime * 10; the
								// default rate 1 at deltaTime 0.02 removes 0.2 per call. Values
								// are not clamped and can go below zero.
								saveData._focusValue -= _detectFields._lostingRate / ValueUpdateStep *
								                        (deltaTime * 50f);
							}
						}
					}

					//--默认用距离检测
					{
						float findLimit = float.PositiveInfinity;

						switch (_detectorType)
						{
							case DetectorType.Distance:
								// With the default factor 5 and a target 8 units away, the limit
								// is 40, so farther targets need more focus. At distance 0 the
								// limit is 0.
								findLimit =
									_detectFields._needHatePerDistance *
									(Vector3.Distance(transform.position, target._bindTrans.position));
								break;
							case DetectorType.Time:
								findLimit = _detectFields._needHatePerDistance;
								break;
						}

						// Cached for GetFocusPercentage and AlmostFound, which read it outside
						// this branch.
						target.tempFoundLimit = findLimit;

						// FocusValue is the highest source value, so one strong source is enough
						// to cross the limit.
						if (target.FocusValue >= findLimit)
							list_targetOverFoundLimit.Add(target);

						// An owner whose sources have all decayed to zero or below is forgotten
						// and unregistered from its user.
						if (target.FocusValue <= 0)
							RemoveFocusTarget(target);
					}
				}
			}

			//目标查找与当前目标切换
			//规则: [锁定发现等级] + [主观 / 客观优先级] / [含有低速追踪] / [发现优先级] / [距离优先级]
			list_validFoundTargets.Clear();

			// Builds list_validFoundTargets in ascending distance to each target's lastRecordPos.
			for (int i = 0; i < list_focusTarget.Count; i++)
			{
				var target = list_focusTarget[i];
				// A target qualifies only if it was supplied this pass and its user type is not
				// listed in notValidFoundTargetType. Its first recorded source must also be
				// enabled and must not be a Sound source.
				bool CheckFocusTargetStillAvailable(FocusTarget focusTarget)
				{
					//未遇到目标
					if (!focusTarget.InRange)
						return false;
					//目标类型不可见
					foreach (var t in notValidFoundTargetType)
					{
						if (target._searchTargetUser.GetSearchTargetUserType == t)
							return false;
					}

					//目标丢失
					if (!focusTarget._searchTargetInfos[0]._searchTarget.enabled)
						return false;

					//排除声音类型的目标
					if (focusTarget._searchTargetInfos[0]._searchTarget.GetSearchSourceType ==
					    SearchSourceType.Sound)
						return false;

					return true;
				}

				if (CheckFocusTargetStillAvailable(target))
				{
					var validFoundTargetCount = list_validFoundTargets.Count;

					float targetDis = Vector3.Distance(transform.position, target.lastRecordPos);

					target.tempSaveToTargetDis = targetDis;

					bool success = false;

					for (int j = 0; j < validFoundTargetCount; j++)
					{
						float dis = list_validFoundTargets[j].tempSaveToTargetDis;

						// Insertion keeps the list ascending, and a target at an equal distance
						// goes after the existing ones. For example, with distances 3 and 7 a new
						// target at 5 lands at index 1.
						if (targetDis < dis)
						{
							list_validFoundTargets.Insert(j, target);
							success = true;
							break;
						}
					}

					if (!success)
					{
						list_validFoundTargets.Add(target);
					}
				}
			}

			//目标切换

			TargetSetting();


			//状态切换条件判断
			bool isTargetExist = list_targetsInRange.Count > 0;
			// isTargetExist counts raw supplied sources, while isSelectedCanFound depends on the
			// filtered list built above.
			bool isSelectedCanFound = list_validFoundTargets.Count > 0;

			//状态切换
			switch (currentState)
			{
				case SearchDetectState.Normal:
					// Any supplied source moves Normal to Focus, even one that is later filtered
					// out.
					if (isTargetExist)
					{
						SwitchState(SearchDetectState.Focus);
						return;
					}

					break;

				case SearchDetectState.Focus:
					if (isTargetExist && CanFound)
					{
						// Escalation needs at least one owner over its limit. If a valid target
						// exists the state becomes Active_Found; if only filtered targets (such as
						// sound sources) crossed, it becomes Active_Search.
						if (list_targetOverFoundLimit.Count > 0)
						{
							if (isSelectedCanFound)
							{
								SwitchState(SearchDetectState.Active_Found);
								return;
							}
							else
							{
								SwitchState(SearchDetectState.Active_Search);
								return;
							}
						}
					}
					else
					{
						// Focus returns to Normal only after every focus target has decayed and
						// been removed.
						if (list_focusTarget.Count == 0)
						{
							SwitchState(SearchDetectState.Normal);
							return;
						}
					}

					break;

				case SearchDetectState.Active_Search:
					// A newly created FocusTarget restarts the search timer. Without one, expiry
					// of the timer forgets all targets and returns to Normal.
					if (isSelectedCanFound && CanFound)
					{
						SwitchState(SearchDetectState.Active_Found);
						return;
					}
					else if (hasNewTarget)
					{
						//视野内有新目标则重置搜索时间
						timer_OverSearch.Restart(_detectFields._time_search);
					}
					else if (timer_OverSearch.OverTime())
					{
						ClearAllTargets();
					}

					break;

				// With no valid target, a current found target that is a SearchTargetController no
				// longer active and enabled sends the detector straight to searching. Otherwise it
				// keeps chasing until the attack lock runs out. The GetCurrent_FoundTarget call
				// also refreshes both records when no lock is held.
				case SearchDetectState.Active_Found:
					//无效发现,开始搜索
					if (!isSelectedCanFound || !CanFound)
					{
						//核对当前锁定目标是否还存在
						if (GetCurrent_FoundTarget() is SearchTargetController sc && !sc.isActiveAndEnabled)
						{
							//直接搜索
							SwitchState(SearchDetectState.Active_Search);
							return;
						}
						else
						{
							//为锁定状态则过渡到搜索
							if (LockTarget == false) SwitchState(SearchDetectState.Active_Search);
						}
					}

					break;
			}
		}

		/// <summary>
		/// 清除所有已感知目标, 重置状态
		/// </summary>
		private void ClearAllTargets()
		{
			// Clear unregisters from every user and empties both focus lists, but leaves
			// currentFoundTarget and the lock time untouched.
			Clear();

			SwitchState(SearchDetectState.Normal);
		}

		/// <summary>
		/// 从 list_targetsInRange 中筛选当前需要追踪的目标
		/// </summary>
		protected virtual void TargetSetting()
		{
		}

		/// <summary>
		/// Merges sources by owner transform: one FocusTarget per user transform, holding one
		/// SaveTargetInfo per source.
		/// </summary>
		private void TryAddFocusTargetInRange(SearchTarget newTarget, out bool _hasNewTarget)
		{
			_hasNewTarget = false;

			if (newTarget == null) return;

			// Known owner: refreshes the range flag and position. A new source joins with its own
			// initial value, and _hasNewTarget stays false.
			if (HasFocusTargetTrans(newTarget.GetSearchTargetUser.GetTransform(), out FocusTarget focus))
			{
				focus.InRange = true;
				focus.lastRecordPos = focus._bindTrans.position;
				if (focus.ContainsSearchTarget(newTarget)) return;
				focus.AddNewSearchTarget(newTarget, newTarget.GetSearchTargetInfo._initValue);

				return;
			}

			//感知主体发生变化，感知主体改变

			FocusTarget newTargetFocus = new();
			// New owner: it registers this detector with the source via TryAddToDetectMe. During a
			// search it becomes the search destination at once.
			newTargetFocus._searchTargetUser = newTarget.GetSearchTargetUser;
			newTargetFocus._bindTrans = newTarget.GetSearchTargetUser.GetTransform();
			newTargetFocus.AddNewSearchTarget(newTarget, newTarget.GetSearchTargetInfo._initValue);
			newTargetFocus.InRange = true;
			newTargetFocus.lastRecordPos = newTargetFocus._bindTrans.position;

			list_focusTarget.Add(newTargetFocus);

			//添加检测访问者
			newTarget.TryAddToDetectMe(this);

			if (currentState == SearchDetectState.Active_Search)
				currentSearchTarget = newTargetFocus;
			_hasNewTarget = true;
		}

		/// <summary>
		/// 是否包含目标
		/// </summary>
		/// <param name="targetTrans"></param>
		/// <param name="outPut"></param>
		/// <returns></returns>
		private bool HasFocusTargetTrans(Transform targetTrans, out FocusTarget outPut)
		{
			// Linear search by transform reference; the first match wins.
			for (int i = 0; i < list_focusTarget.Count; i++)
			{
				if (list_focusTarget[i]._bindTrans == targetTrans)
				{
					outPut = list_focusTarget[i];
					return true;
				}
			}

			outPut = null;
			return false;
		}

		private void RemoveFocusTarget(FocusTarget focusTarget)
		{
			// Unregisters from the user before dropping the entry, so _searchTargetUser must be
			// set.
			focusTarget._searchTargetUser.GetDetectingMeList().Remove(this);

			if (list_focusTarget.Contains(focusTarget))
				list_focusTarget.Remove(focusTarget);
		}

		#endregion

		#region SerachState

		/// <summary>
		/// 改变目标状态
		/// </summary>
		/// <param name="toState"></param>
		private void SwitchState(SearchDetectState toState)
		{
			// The state is assigned before the entry actions. The callback fires on every call,
			// even when the state does not change.
			currentState = toState;

			switch (toState)
			{
				case SearchDetectState.Normal:
					currentSearchTarget = null;
					break;
				case SearchDetectState.Active_Search:
					// Keeps a search target chosen earlier; otherwise it takes the focus target
					// closest to its limit. The timer restarts on every entry.
					if (currentSearchTarget == null)
						currentSearchTarget = GetCurrent_FocusTarget();
					timer_OverSearch.Restart(_detectFields._time_search);

					break;
				case SearchDetectState.Active_Found:
					// Called for its side effect of picking the nearest valid target when no lock
					// is held.
					GetCurrent_FoundTarget();
					break;
			}

			_stateChangeCallback?.Invoke(currentState);
		}

		/// <summary>
		/// 状态改变回调
		/// </summary>
		[Header("Event")] public System.Action<SearchDetectState> _stateChangeCallback;

		#endregion

		private void OnDisable()
		{
			Clear();
		}

		/// <summary>
		/// Builds a new array with the type appended. Duplicates are kept, and the filter applies
		/// from the next update.
		/// </summary>
		public void AddNotValidFoundTargetType(SearchDetectorUserType type)
		{
			notValidFoundTargetType = notValidFoundTargetType.Append(type).ToArray();
		}

		#region Interface

		public SearchDetectState GetCurrentDetectState => currentState;

		/// <summary>
		/// 激活状态
		/// </summary>
		public void ActiveDetect()
		{
		}

		/// <summary>
		/// Null when the current state exposes no target.
		/// </summary>
		public Transform CurrTargetTrans => GetCurrentTarget()?.GetTransform();

		public Transform GetCurrTarget()
		{
			return GetCurrentTarget()?.GetTransform();
		}

		/// <summary>
		/// 获得关注的位置
		/// </summary>
		/// <returns></returns>
		public Vector3 GetFocusPos()
		{
			// Falls back to the agent's own position when there is no focus target.
			FocusTarget focus = GetCurrent_FocusTarget();

			if (focus != null)
				return focus.lastRecordPos;

			return transform.position;
		}

		public SearchTargetUser GetCurrentTarget()
		{
			// Only Focus and Active_Found expose a target; Normal and Active_Search give null.
			switch (currentState)
			{
				case SearchDetectState.Focus:
					return GetCurrent_FocusTarget()?._searchTargetUser;

				case SearchDetectState.Active_Found:
					return GetCurrent_FoundTarget();

				default:
					return null;
			}
		}

		/// <summary>
		/// 获得当前感知列表按发现值最高的Focus Target
		/// </summary>
		/// <returns></returns>
		private FocusTarget GetCurrent_FocusTarget()
		{
			// Picks the entry with the smallest gap (tempFoundLimit - FocusValue) below 999, so
			// the target nearest to being found wins. For example, gaps 30 and 12 select the
			// second. Ties keep the earlier entry, and an empty list or all gaps of 999 or more
			// give null.
			FocusTarget result = null;

			float lastVal = 999;

			for (int i = 0; i < list_focusTarget.Count; i++)
			{
				var target = list_focusTarget[i];
				if (target.AlmostFound < lastVal)
				{
					result = target;
					lastVal = target.AlmostFound;
				}
			}

			return result;
		}

		/// <summary>
		/// 获得当前应该前往的搜索目标的坐标
		/// </summary>
		/// <returns></returns>
		public Vector3 GetCurrent_SearchPos()
		{
			// Falls back to the agent's own position so callers always get a point.
			if (currentSearchTarget != null)
				return currentSearchTarget.lastRecordPos;

			return transform.position;
		}

		/// <summary>
		/// 获得当前应该追击的单位编号
		/// </summary>
		/// <returns></returns>
		public SearchTargetUser GetCurrent_FoundTarget()
		{
			//仍在搜索时间
			if (LockTarget)
				return currentFoundTarget;

			// While the attack lock runs, the pinned user is returned even if it is no longer
			// valid. Otherwise index 0 of the sorted list (the nearest valid target) becomes both
			// search and found target. An empty list returns null but keeps the previous
			// currentFoundTarget.
			if (list_validFoundTargets.Count == 0)
				return null;

			//set to valid found
			FocusTarget validTarget = list_validFoundTargets[0];

			currentSearchTarget = validTarget;
			currentFoundTarget = validTarget._searchTargetUser;
			return currentFoundTarget;
		}

		/// <summary>
		/// 排序 Target到自己的距离
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		private int SortFocusTargetValid_Distance(FocusTarget a, FocusTarget b)
		{
			// Ascending-distance comparison for sorting; negative when a is nearer.
			float dis_A = Vector3.Distance(transform.position, a.lastRecordPos);
			float dis_B = Vector3.Distance(transform.position, b.lastRecordPos);
			return dis_A.CompareTo(dis_B);
		}

		/// <summary>
		/// 先类型后距离进行排序
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		private int SortFocusTargetValid_TypeAndDistance(FocusTarget a, FocusTarget b)
		{
			var typeA = a._searchTargetUser.GetSearchTargetUserType;
			var typeB = b._searchTargetUser.GetSearchTargetUserType;

			// When a is an enemy type and b is not, a sorts after b. Other pairs fall back to
			// distance.
			if ((typeA == SearchDetectorUserType.Enemy_Human ||
			     typeA == SearchDetectorUserType.Enemy_Zombie) &&
			    (typeB != SearchDetectorUserType.Enemy_Human &&
			     typeB != SearchDetectorUserType.Enemy_Zombie))
				return 1;

			if (typeB == SearchDetectorUserType.Enemy_Human &&
			    typeB == SearchDetectorUserType.Enemy_Zombie)
				return 1;

			float dis_A = Vector3.Distance(transform.position, a.lastRecordPos);
			float dis_B = Vector3.Distance(transform.position, b.lastRecordPos);
			return dis_A.CompareTo(dis_B);
		}

		#endregion

		#region Update

		/// <summary>
		/// 检测是否包含特定transform
		/// </summary>
		/// <param name="t"></param>
		/// <returns></returns>
		public bool ContainsTarget(Transform t)
		{
			// True when any focus target is bound to t, whether in range or not.
			return HasFocusTargetTrans(t, out FocusTarget k);
		}


		/// <summary>
		/// 尝试清除指定目标
		/// 如果视野中还有就算了...和不知道
		/// </summary>
		/// <param name="t"></param>
		public void RemoveTargetFromList(Transform t)
		{
			// Removes only the first entry bound to t. If its source is still supplied, the next
			// update recreates it.
			for (int i = 0; i < list_focusTarget.Count; i++)
			{
				if (list_focusTarget[i]._bindTrans == t)
				{
					RemoveFocusTarget(list_focusTarget[i]);
					break;
				}
			}
		}

		/// <summary>
		/// 移除该Search源
		/// </summary>
		/// <param name="t"></param>
		public void RemoveSearchTargetFromList(SearchTarget t)
		{
			// Removes the whole FocusTarget holding the source, including its other sources.
			for (int i = 0; i < list_focusTarget.Count; i++)
			{
				if (list_focusTarget[i].ContainsSearchTarget(t))
				{
					RemoveFocusTarget(list_focusTarget[i]);
					break;
				}
			}
		}

		/// <summary>
		/// 是否会被当前检测器找到
		/// </summary>
		/// <param name="checkUser"></param>
		/// <returns></returns>
		public bool CheckTargetBeingFound(SearchTargetUser checkUser)
		{
			//在被追的状态下
			if (currentState == SearchDetectState.Active_Found)
			{
				//且独立判断感知
				for (var i = 0; i < list_targetsInRange.Count; i++)
				{
					// Only in Active_Found, and true when any supplied source belongs to
					// checkUser, regardless of which user is being chased.
					SearchTarget st = list_targetsInRange[i];
					//发现目标
					if (st.GetSearchTargetUser == checkUser)
						return true;
				}
			}

			return false;
		}

		/// <summary>
		/// 获得注意度百分比
		/// </summary>
		/// <param name="checkUser"></param>
		/// <param name="isFound"></param>
		/// <param name="isLockOnPlayer"></param>
		/// <returns></returns>
		public float GetFocusPercentage(SearchTargetUser checkUser, out bool isFound, out bool isLockOnPlayer)
		{
			// isLockOnPlayer also requires that the chased user is checkUser.
			isFound = currentState == SearchDetectState.Active_Found;

			isLockOnPlayer = currentState == SearchDetectState.Active_Found && currentFoundTarget == checkUser;

			//已发现或搜索
			if (currentState == SearchDetectState.Active_Found ||
			    currentState == SearchDetectState.Active_Search)
			{
				return 1f;
			}

			for (var i = 0; i < list_focusTarget.Count; i++)
			{
				var target = list_focusTarget[i];

				// Ratio to the limit cached in the last Normal/Focus pass; 20 over 40 gives 0.5.
				// It is not clamped, and unknown users report 0.
				if (target._searchTargetUser == checkUser)
					return target.FocusValue / target.tempFoundLimit;
			}

			return 0;
		}

		#endregion

		#region API Refreshing

		/// <summary>
		/// 刷新强制感知目标
		/// </summary>
		/// <param name="atkFrom"></param>
		public void RefreshHatred(SearchTargetUser atkFrom)
		{
		}

		/// <summary>
		/// 攻击中被追踪
		/// 锁定追踪时间
		/// </summary>
		public void AddAtkHatred(SearchTargetUser atkFrom, float lockTime = 5f, SearchTargetUser holder = null)
		{
			// Null attackers and attacks whose source equals holder change nothing.
			if (atkFrom == null)
			{
				return;
			}

			//防止单位自己打自己, 导致被追踪状态
			if (holder != null && atkFrom == holder)
			{
				return;
			}

			//--锁定目标

			//转为跳过目标
			if (currentState != SearchDetectState.Active_Found)
			{
				// Entering Found first lets SwitchState pick the nearest valid target. The
				// attacker then overwrites it, and the lock keeps GetCurrent_FoundTarget returning
				// it for lockTime (default 5) of SearchUpdate deltaTime. A Player_Zombie attacker
				// also removes that type from ignoreList.
				SwitchState(SearchDetectState.Active_Found);
			}

			currentFoundTarget = atkFrom;
			time_lockTarget = lockTime;

			//如果引发仇恨的目标是玩家僵尸, 则Ignore复仇玩家僵尸清除
			if (atkFrom.GetSearchTargetUserType == SearchDetectorUserType.Player_Zombie)
				SetIgnore(false, SearchDetectorUserType.Player_Zombie);
		}

		#endregion

		#region Ignore Operator

		/// <summary>
		/// 忽略的目标清单
		/// </summary>
		protected HashSet<SearchDetectorUserType> ignoreList = new HashSet<SearchDetectorUserType>();

		public HashSet<SearchDetectorUserType> GetIgnoreList => ignoreList;

		/// <summary>
		/// 设置ignore
		/// </summary>
		/// <param name="isIgnore"></param>
		/// <param name="type"></param>
		public void SetIgnore(bool isIgnore, SearchDetectorUserType type)
		{
			// Adds or removes the type; the HashSet makes repeated adds and removing an absent
			// type harmless.
			if (isIgnore)
			{
				if (ignoreList.Contains(type) == false)
				{
					ignoreList.Add(type);
				}
			}
			else
			{
				ignoreList.Remove(type);
			}
		}

		protected virtual void SetIgnorePlayerZombie(bool enable)
		{
		}

		#endregion

		public void Clear()
		{
			// Iterates backwards so each entry is unregistered from its user. The state is left
			// unchanged.
			for (int i = list_focusTarget.Count - 1; i >= 0; i--)
			{
				var focusTarget = list_focusTarget[i];
				RemoveFocusTarget(focusTarget);
			}

			list_focusTarget.Clear();
			list_validFoundTargets.Clear();
		}

		/// <summary>
		/// 强制转换状态
		/// </summary>
		/// <param name="targetState"></param>
		public void ForceSwitchState(SearchDetectState targetState)
		{
			SwitchState(targetState);
		}

		/// <summary>
		/// 设置在有效侦察范围中的单位
		/// </summary>
		/// <param name="newTargets"></param>
		public void SetNewTargets(List<SearchTarget> newTargets)
		{
			// Keeps the caller's list reference, so later changes the caller makes to it are seen
			// by the next update.
			list_targetsInRange = newTargets;
		}

		protected virtual void OnActiveUpdate()
		{
		}

		protected virtual void OnAddFocusTarget(SearchTarget target)
		{
		}

		/// <summary>
		/// One tracked owner with all its sources. InRange, lastRecordPos, tempFoundLimit and
		/// tempSaveToTargetDis are rewritten by each detector update.
		/// </summary>
		[Serializable]
		public class FocusTarget
		{
			public SearchTargetUser _searchTargetUser;

			public Transform _bindTrans;

			public bool InRange;

			public Vector3 lastRecordPos;

			public float tempFoundLimit;

			public float tempSaveToTargetDis;

			public float FocusValue
			{
				get
				{
					// Maximum of the source values, floored at 0: an empty list or all-negative
					// values give 0.
					float result = 0f;
					for (int i = 0; i < _searchTargetInfos.Count; i++)
					{
						float newValue = _searchTargetInfos[i]._focusValue;
						if (newValue > result)
						{
							result = newValue;
						}
					}

					return result;
				}
			}

			public List<SaveTargetInfo> _searchTargetInfos = new List<SaveTargetInfo>();

			/// <summary>
			/// Overwrites every source's value with t.
			/// </summary>
			public void ForceSet(float t)
			{
				for (int i = 0; i < _searchTargetInfos.Count; i++)
				{
					_searchTargetInfos[i]._focusValue = t;
				}
			}

			public void AddNewSearchTarget(SearchTarget newSearchTarget, float value)
			{
				_searchTargetInfos.Add(new SaveTargetInfo()
					{ _searchTarget = newSearchTarget, _focusValue = value });
			}

			public bool ContainsSearchTarget(SearchTarget checkSearchTarget)
			{
				var count = _searchTargetInfos.Count;

				for (int i = 0; i < count; i++)
				{
					if (_searchTargetInfos[i]._searchTarget == checkSearchTarget)
						return true;
				}

				return false;
			}

			/// <summary>
			/// Focus still missing before the limit; it turns negative once the target is over it.
			/// </summary>
			public float AlmostFound => tempFoundLimit - FocusValue;

			public class SaveTargetInfo
			{
				public SearchTarget _searchTarget;

				public float _focusValue;
			}
		}

		/// <summary>
		/// Settings for one sense. Update draws them and CheckTargetInRange tests a target against
		/// the radius.
		/// </summary>
		[Serializable]
		public class SearchDetectorInfo
		{
			/// <summary>
			/// 该类型探测范围
			/// </summary>
			[Tooltip("该类型探测范围")] public SearchSourceType _type;

			public float _radius;

			public float _searchFoundMulti = 1;

			public bool _raycast = true;

			/// <summary>
			/// SightOnly,正面多少度
			/// </summary>
			[Tooltip("SightOnly,正面多少度")] public float _visionView = 160;

			public float foundVisionView = 360;

			public bool CheckTargetInRange(Transform trans, SearchTarget target)
			{
				// The target's own radius widens the check. With radius 10 and target radius 0.5,
				// a distance of 10.4 counts as in range and exactly 10.5 does not.
				float trueDetectRadius = _radius + target.GetRadius;

				if ((target.transform.position - trans.position).magnitude < trueDetectRadius)
				{
					return true;
				}

				return false;
			}

			public void SetFrom(SearchDetectorInfo detect)
			{
				// Copies four fields; _searchFoundMulti and foundVisionView keep their current
				// values.
				_type = detect._type;
				_radius = detect._radius;
				_visionView = detect._visionView;
				_raycast = detect._raycast;
			}

			public static SearchDetectorInfo CreateInstance(SearchSourceType type, float radius, float searchFoundMulti,
				bool raycast, float visionView)
			{
				return new SearchDetectorInfo()
				{
					_type = type,
					_radius = radius,
					_searchFoundMulti = searchFoundMulti,
					_raycast = raycast,
					_visionView = visionView
				};
			}
		}
	}

	[Serializable]
	public class SearchDetectFields
	{
		/// <summary>
		/// Copies all three tuning values and returns this for chaining.
		/// </summary>
		public SearchDetectFields SetFrom(SearchDetectFields other)
		{
			_lostingRate = other._lostingRate;
			_needHatePerDistance = other._needHatePerDistance;
			_time_search = other._time_search;

			return this;
		}

		public static SearchDetectFields CreateInstance(float lostingRate, float needHatePerDistance, float time_search)
		{
			return new SearchDetectFields()
			{
				_lostingRate = lostingRate,
				_needHatePerDistance = needHatePerDistance,
				_time_search = time_search
			};
		}

		/// <summary>
		/// Defaults: decay rate 1, limit factor 5 and a search duration of 10 in SearchUpdate time.
		/// </summary>
		public float _lostingRate = 1f;
		public float _needHatePerDistance = 5f;
		public float _time_search = 10;
	}
}
