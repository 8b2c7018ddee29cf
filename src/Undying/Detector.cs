/*
 * Hit detection for a DetectorUser, in two forms. As a component, its box collider's trigger
 * contacts report each hurt box owner to the user's OnAttack once, until OnDisable or
 * EnableAttacker clears the history. As static helpers, RaycastDetect and SectorDetect cast rays
 * into a shared sixteen-entry buffer and confirm hurt box hits through HandleHit, which calls the
 * user's OnRaycastHit. An optional debug cube follows the detector's active state and size.
 */
using System.Collections.Generic;
using UnityEngine;
using SF;
using System;

namespace Undying
{
	public class Detector : MonoBehaviour
	{


		public const string PlayerDetector = "player_detector";
		public const string EnemyDetector = "enemy_detector";

		/// <summary>
		/// Attacker type that a struck detector's IgnoreAtkFrom checks; set by InitAttacker.
		/// </summary>
		[SerializeField] AttackerType _atkerType;

		//special handle
		[Header("AimPos")]
		Transform trans_Head;
		Transform trans_Base;



		/// <summary>
		/// Null until SetDetectorUser is called; OnTriggerEnter ignores every contact while it is
		/// null.
		/// </summary>
		DetectorUser _detectorUser;
		//narrowCheck
		public BoxCollider _boxCollider;
		//helper
		public GameObject _debugPrefab;

		/// <summary>
		/// Instance of _debugPrefab made in Start, parented to this detector at local zero.
		/// </summary>
		GameObject _debugCube;
		public const float DebugTime = 0.5f;

		[Header("Main")]
		bool _detectorActive = true;


		public bool HideDebugCube = false;
		public bool IsSec = false;

		public bool ProtectedRecord;

		//some history
		HashSet<IHurtBox> _enteredHurtBoxes = new HashSet<IHurtBox>();
		/// <summary>
		/// Together with the hurt box set, this reports each owner once: an owner with ten limb
		/// hurt boxes triggers OnAttack on the first box that enters and never on the other nine.
		/// </summary>
		HashSet<IHurtBoxOwner> _owners = new HashSet<IHurtBoxOwner>();

		void Start()
		{
			// Falls back to a BoxCollider on the same object when none is assigned; EnableAttacker
			// and SetDetectorSize need it.
			if (_boxCollider == null)
				_boxCollider = GetComponent<BoxCollider>();

			if (!HideDebugCube)
			{
				if (_debugCube == null)
				{
					if (_debugPrefab != null)
					{
						_debugCube = Instantiate(_debugPrefab);
						_debugCube.transform.parent = transform;
						_debugCube.transform.localPosition = new Vector3(0, 0, 0);
						_debugCube.SetActive(_detectorActive);
					}

				}
			}

		}

		private void OnDisable()
		{
			// Clearing the history on disable lets the same targets be hit again after
			// re-enabling.
			_enteredHurtBoxes.Clear();
			_owners.Clear();
		}

		private void OnTriggerEnter(Collider other)
		{

			if (!_detectorActive)
				return;

			if (_detectorUser == null)
				return;

			// HashSet.Add returns false for a hurt box already seen, so re-entering contact is
			// ignored.
			if (other.TryGetComponent(out IHurtBox hurtbox) &&
				_enteredHurtBoxes.Add(hurtbox))
			{
				if (hurtbox is IHurtBoxOld detector)
				{
					var _detector = detector.GetDetector;
					// Skips a hurt box whose detector is active and belongs to this same user, or
					// whose detector ignores this attacker type. The box is already recorded in
					// the set, so it stays skipped until the history is cleared.
					if (_detector._detectorActive && _detectorUser == _detector.Owner as DetectorUser)
						return;
					else if (_detector.IgnoreAtkFrom(_atkerType))
						return;


				}
				if (_owners.Add(hurtbox.Owner))
					_detectorUser.OnAttack(hurtbox);
			}
		}

		public void SetDetectorUser(DetectorUser user)
		{
			_detectorUser = user;
		}

		public DetectorUser GetUser()
		{
			return _detectorUser;
		}

		public T GetUser<T>()
		{
			// Casts through object, so this throws InvalidCastException when the user is not a T.
			return (T)(object)_detectorUser;
		}


		public void SetDetectorActive(bool active)
		{

			_detectorActive = active;

			if (_debugCube != null)
			{
				_debugCube.SetActive(_detectorActive);
			}

			// Toggling enabled also runs OnDisable, which clears the hit history; the
			// _detectorActive check is what OnTriggerEnter uses to reject contacts.
			enabled = _detectorActive;
		}

		public bool IsDetectorActive()
		{
			return _detectorActive;
		}

		public void SetDetectorSize(float x, float y, float z)
		{

			SetDetectorSize(new Vector3(x, y, z));
		}

		public void SetDetectorPosition(float x, float y, float z)
		{

			SetDetectorPosition(new Vector3(x, y, z));
		}

		public void SetDetectorPosition(Vector3 pos)
		{
			transform.localPosition = pos;
			// Repositioning also resets the local rotation.
			transform.localRotation = Quaternion.identity;
		}

		public void SetDetectorSize(Vector3 size)
		{
			if (_boxCollider == null)
			{
				return;
			}

			// The debug cube's scale is set to the same vector, so it follows the collider size.
			_boxCollider.size = size;

			if (_debugCube != null)
			{
				_debugCube.transform.transform.localScale = size;
			}
		}

		/// <summary>
		/// Either aim point falls back to this detector's own transform and caches it, so without
		/// separate transforms both return the same position.
		/// </summary>
		public Vector3 AimPosition(bool aimHead = false)
		{
			if (aimHead)
			{
				if (trans_Head == null)
				{
					trans_Head = transform;
				}
				return trans_Head.position;
			}


			if (trans_Base == null)
			{
				trans_Base = transform;
			}
			return trans_Base.position;
		}

		/// <summary>
		/// Shared by all detectors: a ray that crosses more than sixteen colliders keeps only
		/// sixteen of those hits. The public list is overwritten on each RaycastDetect call.
		/// </summary>
		static RaycastHit[] _tempRaycaseRet = new RaycastHit[16];
		public static List<RaycastHit> _tempRaycastRetsTrans = new List<RaycastHit>();


		public static RaycastHit? RaycastDetect(DetectorUser user, string tag, Ray ray, float shotRange, int layerMask, Func<Transform, DetectorUser, bool> friendlyNpcChecker, int testCount = 1, string ignoreTag = null, bool debug = false)
		{
			RaycastHit? ret = null;

			var rayCount = Physics.RaycastNonAlloc(
				ray,
				_tempRaycaseRet,
				shotRange,
				layerMask);

			_tempRaycastRetsTrans.Clear();
			for (int i = 0; i < rayCount; i++)
			{
				_tempRaycastRetsTrans.Add(_tempRaycaseRet[i]);
			}

			// The hits are sorted by distance from the ray origin so the checks below run nearest
			// first.
			AIHelper.SortByDistance(ray.origin, _tempRaycastRetsTrans);

			for (int i = 0; i < _tempRaycastRetsTrans.Count; i++)
			{
				var hitInfo = _tempRaycastRetsTrans[i];

				// Tests run in this order: ignored tag, friendly NPC, layers 25 or 12, which stop
				// the ray and return that hit, then hurt boxes whose owner is active and is not
				// the user.
				if (ignoreTag != null && hitInfo.collider.tag == ignoreTag)
				{
					continue;
				}
				else if (friendlyNpcChecker(hitInfo.transform, user))
				{
					continue;
				}
				else if (hitInfo.collider.gameObject.layer == 25
					|| hitInfo.collider.gameObject.layer == 12)
				{
					ret = hitInfo;
					break;
				}
				else if (hitInfo.collider.TryGetComponent<IHurtBox>(out var hurtBox))
				{
					if (hurtBox.Owner.IsActive && hurtBox.Owner != user as IHurtBoxOwner)
					{
						bool hitRet = HandleHit(user, ray, hitInfo);
						if (hitRet)
						{
							ret = hitInfo;
							// testCount is how many confirmed hits the ray may pass through: with
							// 2, the loop stops after the second confirmed hit, and ret holds that
							// farther hit.
							if (--testCount <= 0)
							{
								break;
							}
						}
					}
				}
				else
				{
					if (HandleHit(user, ray, hitInfo))
					{
						ret = hitInfo;
						if (--testCount <= 0)
						{
							break;
						}
					}
				}
			}


			if (debug)
			{
				var fromPos = ray.origin;
				var toPos = fromPos + ray.direction * shotRange;
				SUtils.InstantiateResourcePrefab("DebugDraw/DebugLine", null, true).
					GetComponent<SDebugLine>().Show(fromPos, toPos, DebugTime);
			}
			return ret;

		}


		public static void SectorDetect(DetectorUser user, string tag, SectorInfo sectorInfo, int layerMask, int testCount = 1, bool debug = false)
		{

			// Casts one ray from the sector origin toward each collider found in the sector, with
			// a confirm budget of testCount per ray. These hits are not sorted, and a hurt box
			// crossed by several rays goes to HandleHit once per ray.
			var raycols = SSectorUtils.OverlapSector(sectorInfo, layerMask);

			for (int i = 0; i < raycols.Count; i++)
			{
				var col = raycols[i];
				Ray ray = default;
				ray.origin = sectorInfo._pos;
				var offset = col.transform.position - sectorInfo._pos;
				// Flattening the offset keeps each ray horizontal, whatever the target's height.
				offset.y = 0;
				ray.direction = offset.normalized;

				var rayCount = Physics.RaycastNonAlloc(
					ray,
					_tempRaycaseRet,
					sectorInfo._range,
					layerMask);

				int raytestcount = testCount;
				for (int j = 0; j < rayCount; j++)
				{
					if (HandleHit(user, ray, _tempRaycaseRet[j]))
					{
						if (--raytestcount <= 0)
						{
							break;
						}
					}
				}
			}

			if (debug)
			{
				var fromPos = sectorInfo._pos;
				var dir = sectorInfo._dir.normalized;

				// The debug lines mark the sector's two edges, at plus and minus the half angle
				// around the Y axis.
				var dir1 = Quaternion.Euler(0, sectorInfo._halfRad * Mathf.Rad2Deg, 0) * dir;
				var dir2 = Quaternion.Euler(0, -sectorInfo._halfRad * Mathf.Rad2Deg, 0) * dir;


				SUtils.InstantiateResourcePrefab("DebugDraw/DebugLine", null, true).GetComponent<SDebugLine>()
					.Show(fromPos, fromPos + dir1 * sectorInfo._range, DebugTime);
				SUtils.InstantiateResourcePrefab("DebugDraw/DebugLine", null, true).GetComponent<SDebugLine>()
					.Show(fromPos, fromPos + dir2 * sectorInfo._range, DebugTime);

			}




		}
		/// <summary>
		/// Returns false for colliders without an IHurtBox. For an AttackDetector hurt box it also
		/// rejects the user's own detector and, while that detector is active, attacker types it
		/// ignores. Otherwise it reports the hit to the user and returns true.
		/// </summary>
		public static bool HandleHit(DetectorUser user, Ray ray, RaycastHit hitInfo)
		{
			if (!hitInfo.collider.TryGetComponent<IHurtBox>(out var hurtbox))
				return false;

			// 击中锁血目标 因为会穿透 所以那次射击也是Confirm
			if (hurtbox is AttackDetector _detector)
			{
				if (hurtbox.Owner == user as IHurtBoxOwner)
					return false;

				if (_detector._detectorActive)
				{
					if (user is IAttacker _atker && _detector.IgnoreAtkFrom(_atker.GetAttackerType))
						return false;
				}
			}
			user.OnRaycastHit(hurtbox, hitInfo);
			return true;
		}

		public void InitAttacker(AttackerType atkerType)
		{
			this._atkerType = atkerType;
		}

		/// <summary>
		/// Clears the hit history and toggles the box collider; _boxCollider must already be set,
		/// either in the inspector or by Start.
		/// </summary>
		public void EnableAttacker(bool enable)
		{
			_enteredHurtBoxes.Clear();
			_owners.Clear();

			_boxCollider.enabled = enable;
		}
	}

}
