/*
 * Game actor that adds a serializable list of explored-actor strings.
 */
using System;
using System.Collections.Generic;
using Undying.Actor;
using Undying.Service;
using UnityEngine;

[Serializable]
public class MiniMap : GameActor
{
    public List<string> exploredActors;
}
