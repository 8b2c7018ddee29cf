/*
 * A search detector whose Inspector flags become ignored target types at Awake, and which reports
 * target changes to SearchDetectService. It registers with the service while enabled. On disable
 * it clears its state, reports any held target as lost, and unregisters. TargetSetting makes the
 * first valid found target current, and reports the old target lost and the new one added only
 * when that target changes.
 */
using UnityEngine;
using Undying.GameCharacter;

namespace Undying
{	
	/// <summary>
	/// 搜尋偵測的元件，將對像影響力相乘的希望埋在這
	/// lod 可省略
	/// </summary>
	public class CompHumanDetect : Undying.SearchDetect
	{
		/// <summary>
		/// The only ignore flag that defaults to true, so player zombies are skipped unless it is
		/// switched off.
		/// </summary>
		[SerializeField]
		private bool _ignorePlayerZombie = true;

		/// <summary>
		/// 搜尋者類型
		/// </summary>
		[SerializeField]
		private SearchDetectorUserType searcherType;

		/// <summary>
		/// 設定為false可修改條件
		/// </summary>
		[SerializeField]
		private bool _ignorePlayer;

		/// <summary>
		/// 設定為false可修改條件
		/// </summary>
		[SerializeField]
		private bool _ignoreAnimal;

		/// <summary>
		/// 設定為false可修改條件
		/// </summary>
		[SerializeField]
		private bool _ignoreWeak;
		
		/// <summary>
		/// 設定為false可修改條件
		/// </summary>
		[SerializeField]
		private bool _ignoreRobot;

		/// <summary>
		/// 設定為false可修改條件
		/// </summary>
		[SerializeField]
		private bool _ignoreEnemyZombie;
		
		/// <summary>
		/// 設定為false可修改條件s
		/// </summary>
		[SerializeField]
		private bool _ignoreEnemyHuman;
		
		/// <summary>
		/// 設定為false可修改條件s
		/// </summary>
		[SerializeField]
		private bool _ignoreNpc;
		
		/// <summary>
		/// 取得搜尋者類型
		/// </summary>
		/// <returns></returns>
		public override SearchDetectorUserType GetSearcherType()
		{
			return searcherType;
		}
		
		private void Awake()
		{
			//啟動時將忽略的類型設定成訊息
			if (_ignorePlayer == true)
			{
				SetIgnore(true, SearchDetectorUserType.Player);
			}
			
			if (_ignorePlayerZombie == true)
			{
				SetIgnore(true, SearchDetectorUserType.Player_Zombie);
			}
			
			if (_ignoreAnimal == true)
			{
				SetIgnore(true, SearchDetectorUserType.Animal);
			}
			
			if (_ignoreWeak == true)
			{
				SetIgnore(true, SearchDetectorUserType.Player_Weak);
			}
			
			if (_ignoreRobot == true)
			{
				SetIgnore(true, SearchDetectorUserType.Robot);
			}

			if (_ignoreEnemyZombie == true)
			{
				SetIgnore(true, SearchDetectorUserType.Enemy_Zombie);
			}
			
			if (_ignoreEnemyHuman == true)
			{
				SetIgnore(true, SearchDetectorUserType.Enemy_Human);
			}

			if (_ignoreNpc == true)
			{
				SetIgnore(true,SearchDetectorUserType.NPC);
			}
		}
		
		
		private void OnEnable()
		{
			Service.SearchDetectService.AddSearchDetector(this);
		}
		
		private void OnDisable()
		{
			Clear();

			// Reported before CurrentTarget is nulled, so the service still receives the old
			// target's user.
			if (CurrentTarget != null)
			{
				Service.SearchDetectService.SearchDetectLoseTarget(CurrentTarget._searchTargetUser, this);
			}
			
			CurrentTarget = null;
			
			Service.SearchDetectService.RemoveSearchDetect(this);
		}

		//尋找目標函式
		protected override void TargetSetting()
		{
			if (list_validFoundTargets.Count > 0)
			{
				// Only the first valid target is ever held as current.
				var nowTarget = list_validFoundTargets[0];
				if (CurrentTarget == nowTarget)
				{
					// Returning early for an unchanged target avoids repeated lose and add reports
					// on every search.
					return;
				}
				
				if (CurrentTarget != null &&
				    CurrentTarget._searchTargetUser != null)
				{
					Service.SearchDetectService.SearchDetectLoseTarget(CurrentTarget._searchTargetUser, this);
				}
				
				CurrentTarget = nowTarget;
				
				Service.SearchDetectService.SearchDetectAddTarget(nowTarget._searchTargetUser, this);
			}
			else
			{
				//要將之前的目標丟出
				if (CurrentTarget != null)
				{
					Service.SearchDetectService.SearchDetectLoseTarget(CurrentTarget._searchTargetUser, this);
				}

				CurrentTarget = null;
			}
		}		
	}
}
