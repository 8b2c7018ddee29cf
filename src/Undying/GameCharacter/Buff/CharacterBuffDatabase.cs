/*
 * ScriptableObject asset that holds a list of buff definitions and looks them up by buff id to
 * create fresh buff instances. InitDatabase must run before GetBuffDefine or GetBuff, because the
 * lookup dictionary is built only there. AddDefine changes only the list, so a definition added
 * later is not found until InitDatabase runs again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Undying.GameCharacter.Buff
{

    [CreateAssetMenu(menuName = "Undying/Character/Buff/CharacterBuffDatabase")]
    public class CharacterBuffDatabase : ScriptableObject
    {
        [SerializeField]
        List<CharacterBuffDefineBase> defines = new List<CharacterBuffDefineBase>();

        Dictionary<string, CharacterBuffDefineBase> dataDic;

        public const string Path = "Assets/_GameAssets/Groups/DefaultLocalGroup/Buff/CharacterBuff/CharacterBuffDatabase.asset";

        public void InitDatabase()
        {
            dataDic = new Dictionary<string, CharacterBuffDefineBase>();
            foreach (CharacterBuffDefineBase define in defines)
            {
                if (define == null)
                {
                    continue;
                }
                // Dictionary.Add throws if two definitions return the same id, so each definition
                // needs a distinct GetBuffId.
                dataDic.Add(define.GetBuffId(), define);
            }
        }

        public CharacterBuffDefineBase GetBuffDefine(string buffId)
        {
            if (dataDic.TryGetValue(buffId,out var define))
            {
                return define;
            }
            // An unknown id throws instead of returning null, so callers must pass only ids that
            // are present in the list.
            throw new Exception("Buff数据库中不存在BuffId为" + buffId + "的Buff");
        }

        public CharacterBuffBase GetBuff(string buffId)
        {
            // Each call builds a new buff from the definition, so callers never share an instance.
            return GetBuffDefine(buffId).GetBuff();
        }

        public void AddDefine(CharacterBuffDefineBase define)
        {
            defines.Add(define);
        }

        public bool ContainDefine(CharacterBuffDefineBase define)
        {
            return defines.Contains(define);
        }
    }
}
