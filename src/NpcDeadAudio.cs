/*
 * Holds the dead and hurt audio event ids set in the Inspector and exposes them read-only.
 */
using FMOD.Studio;
using FMODUnity;
using UnityEngine;

public class NpcDeadAudio : MonoBehaviour
{
    [SerializeField] private string deadEventId;
    [SerializeField] private string hurtEventId;
    public string NpcDeadAudioId => deadEventId;
    public string NpcHurtAudioId => hurtEventId;
}
