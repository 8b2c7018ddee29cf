/*
 * Serializable runtime record of one NPC. It covers state, relationship level and experience,
 * wealth and help history, and escape and trading bookkeeping. It also holds an energy value, the
 * current delegated task and the NPC's static characteristics. Derived properties translate the
 * raw fields: FriendShipType casts the level to NpcRelationshipV2, the two State_ checks classify
 * _npcState, and Bag creates a 12-slot bag on first access.
 */
using System;
using System.Collections.Generic;
using Undying;
using Undying.Inventory;
using Undying.Item;

namespace Undying
{
	[Serializable]
	public class NPCActor
	{
		#region ISave
		/// <summary>
		/// Null when characteristics is unset.
		/// </summary>
		public string NpcId => characteristics?.npcId;
		#endregion
		
		public NPCState _npcState = NPCState.Trading;
		public bool _isBadGuy;

		//使用FriendShipType来得到友好度等级
		public int _friendshipLv;

		public int _friendshipExp;

		//不建议直接访问bag，请访问Bag
		[UnityEngine.SerializeField]
		private Bag bag;

		//NPC 财富
		public int _helpedWealthValue;

		//他人帮助过NPC的物品
		public List<ItemInfo> _helpedItems;

		public bool _escapeFlag = false;

		public float _escapeTimeStamp;

		public float _nextUpdateBagTime;

		// 记录玩家帮助NPC时玩家获得的财富
		public int _wealthChangedValue;

		public int _gameLoseCounter;

		public int _gameWinCounter;

		public int _gameCounter;

		public FaceDownFaceUpData _faceDownFaceUpData;

		public string _currentLocationLevel;

		//置为true可以强制从固定点撤离
		public bool _useSpePos;

		public bool _lockChair;

		public int energyValue;
		
		public DelegatedTask delegatedTask;
		
		public NpcCharacteristics characteristics;

		public int _tradeSequence = -1;

		public NpcRelationshipV2 FriendShipType => (NpcRelationshipV2)_friendshipLv;

		/// <summary>
		/// False only for the two dead states; every other state counts as alive.
		/// </summary>
		public bool State_IsAlive
		{
			get
			{
				switch (_npcState)
				{
					case NPCState.Dead_Buried:
					case NPCState.Dead_Unburied:
						return false;
				}

				return true;
			}
		}

		/// <summary>
		/// True only for WanderNormal, Trading and Talking.
		/// </summary>
		public bool State_IsAliveAndActive
		{
			get
			{
				switch (_npcState)
				{
					case NPCState.WanderNormal:
					case NPCState.Trading:
					case NPCState.Talking:
						return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Unlike NpcId, this dereferences characteristics directly, so it throws when
		/// characteristics is null.
		/// </summary>
		public CampType Camp => characteristics.camp;
		
		public Bag Bag
		{
			get
			{
				if (bag == null)
				{
					bag = new Bag();
					bag.SetBagSlotCount(12);
				}
				
				return bag;
			}
		}
	}
}
