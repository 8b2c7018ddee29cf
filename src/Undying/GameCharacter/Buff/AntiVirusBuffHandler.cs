/*
 * Asset-creatable handler for AntiVirusBuff that holds a serialized AntiVirusBuffDefine reference
 * and keeps the base's no-op update.
 */
using UnityAtoms.BaseAtoms;
using UnityEngine;

namespace Undying.GameCharacter.Buff
{
    [CreateAssetMenu(menuName = nameof(Undying) + "/Character/Buff/Handler/" + nameof(AntiVirusBuffHandler))]
    public class AntiVirusBuffHandler : BuffHandlerBase<AntiVirusBuff>
    {
        [SerializeField] private AntiVirusBuffDefine config;
    }
}
