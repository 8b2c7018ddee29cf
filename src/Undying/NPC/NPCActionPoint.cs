/*
 * Scene marker component that gives an NPC action point its type and an occupancy flag.
 */
using System;
using UnityEngine;

namespace Undying.NPC
{
    public class NPCActionPoint : MonoBehaviour, INPCScenePoint
    {
        public NPCActionPointType Type;

        public bool Occupied;
    }
}
