/*
 * A ScriptableObject asset, created from the Config/ConfigTable menu, that holds a plain list of
 * other ScriptableObjects.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Config/ConfigTable")]
public class ConfigTable : ScriptableObject
{
    public List<ScriptableObject> configs;
}
