/*
 * Saved state of a broken car: its remaining, unsigned Endurance.
 */
using System;
using Ludiq;
using Undying.Actor;
using Undying.GameData;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[Serializable]
public class BrokenCar : GameActor
{
    public uint Endurance;
}
