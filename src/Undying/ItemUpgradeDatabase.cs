/*
 * Asset mapping item ids to their enhancement options. InitDatabase must run first to copy the
 * serialized configs into the dictionary that every lookup reads; before that, lookups find
 * nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Sirenix.Serialization;
using Undying;

namespace Undying
{
[CreateAssetMenu(menuName = "Undying/Database/ItemUpgradeDatabase")]
public class ItemUpgradeDatabase : ScriptableObject
{

	[Serializable]
	public class ItemIdOptionPair
	{
		public ItemId itemId;
		[SerializeReference]
		public Undying.ItemEnhanceOption[] options = Array.Empty<Undying.ItemEnhanceOption>();
	}
	public ItemIdOptionPair[] configs = new ItemIdOptionPair[1];
	
	private Dictionary<string, Undying.ItemEnhanceOption[]> _lookUpDic = new Dictionary<string, Undying.ItemEnhanceOption[]>();
    
    public void InitDatabase()
    {
	    _lookUpDic.Clear();
	    foreach (var c in configs)
	    {
		    // Dictionary.Add throws on a repeated item id, so each id may appear in only one
		    // config entry.
		    _lookUpDic.Add(c.itemId.StringItemId, c.options);
	    }
    }
    
    public ItemEnhanceOption GetEnhanceOption(string itemId, string optionKey)
	{
		if (_lookUpDic.TryGetValue(itemId, out var enhanceOptions))
		{
			foreach (var enhanceOption in enhanceOptions)
			{
				// The first option whose Key matches wins.
				if (enhanceOption.Key == optionKey)
				{
					return enhanceOption;
				}
			}
		}

		return null;
	}


	/// <summary>
	/// Copies at most result.Length options, sets the remaining slots to null, and returns how many
	/// were copied. For example, 3 options into a 5-slot array fill slots 0–2, null slots 3–4, and
	/// return 3. An unknown id leaves result untouched.
	/// </summary>
	public int GetEnhanceOptionsNonAlloc(string itemId, ItemEnhanceOption[] result)
	{
		int count = 0;
		if (string.IsNullOrEmpty(itemId))
		{
			return 0;
		}
		if (_lookUpDic.TryGetValue(itemId, out var options))
		{
			for (int i = 0; i < result.Length; ++i)
			{
				if (i < options.Length)
				{
					result[i] = options[i];
					count++;
				}
				else
				{
					result[i] = null;
				}
			}
		}
		return count;
	}
	public ItemEnhanceOption[] GetAllEnhanceOptions(string itemId)
	{
		if (_lookUpDic.TryGetValue(itemId, out var options))
		{
			// Returns the stored array itself, not a copy, so callers must not modify it.
			return options;
		}
		return Array.Empty<ItemEnhanceOption>();
	}
}
}
