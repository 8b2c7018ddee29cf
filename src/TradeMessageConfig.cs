/*
 * Defines an asset, created from the Data menu, that stores a list of trade message strings.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Data/TradeMessageConfig", fileName = "New TradeMessage Config")]
public class TradeMessageConfig : ScriptableObject
{
    public List<string> TradeMessages;
}
