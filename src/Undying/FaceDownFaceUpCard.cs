using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Undying
{
	public class FaceDownFaceUpCard
	{
		public _cardType Type;
		public Vector2 position;
		public Action<Vector2> PlayCardAnimate_Npc;
		/// <summary>
		/// Card choices for the rock-paper-scissors betting minigame.
		/// </summary>
		public enum _cardType
		{
			Rock,
			Paper,
			Scissors
		}
		void Start()
		{
		
		}

		void Update()
		{
		
		}

		public void PlayAnimate_Npc()
		{
			
		}
	}
	/// <summary>
	/// Serialized settings for one minigame opponent; the rates and weights are floats and the
	/// health and wealth values are ints.
	/// </summary>
	[Serializable]
	public class FaceDownFaceUpData
	{
		public string yarnNode;
        public int _npcInitialHp;
        public float _npcNormalDrawRate;
        public float _npcAfterWinDrawRate;
        public float _npcRateWeight;
        public int _npcMaxHp;
        public string[] _tricksNpc;
        public string[] _passiveTricksNpc;
        public int _wealthValue;
        public float _stakeWealthMultipleWeight;
        public float _raiseWealthMultipleWeight;
        public float _giveupRaiseRate;
        public float _giveupRaiseRateChangedValue;
        public string _npcWantedItemId;
        public System.Collections.Generic.List<ItemId> stakeItemsId;
        public float stakeWealthEachGame;
	}
}
