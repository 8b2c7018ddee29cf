/*
 * Lets editor code read and set skill levels per skill. SkillEditor.SetUp builds one
 * SkillEditorItem for each handler in the handler center. Each item forwards its Level reads and
 * writes to the runtime database by skill ID, and its max level comes from the handler center.
 * Items work only after SetUp, and a second SetUp swaps in a new list whose items point at the
 * same editor.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Undying
{
    public class SkillEditorItem
    {
        SkillEditor _skillEditor;

        public string SkillId;

        public void SetUp(SkillEditor skillEditor, string skillId)
        {
            _skillEditor = skillEditor;
            SkillId = skillId;
        }

        public int Level
        {
            get =>_skillEditor.GetSkillLevel(SkillId);
            // Passes the value through to the runtime database without checking it against
            // MaxLevel.
            set => _skillEditor.SetSkillLevel(SkillId, value);
        }

        int MaxLevel => _skillEditor.GetSkillMaxLevel(SkillId);
    }

    public class SkillEditor
    {
        SkillHandlerCenter _skillHandlerCenter;
        SkillRuntimeDatabase _skillRuntimeDatabase;
        public List<SkillEditorItem> Skills;

        public void SetUp(SkillHandlerCenter skillHandlerCenter, SkillRuntimeDatabase skillRuntimeDatabase)
        {
            _skillHandlerCenter = skillHandlerCenter;
            _skillRuntimeDatabase = skillRuntimeDatabase;
            Debug.Log("Create Skills");
            // Items come out in the order the handler center lists its skills.
            Skills = new List<SkillEditorItem>();
            foreach (var skillHandler in skillHandlerCenter.Skills)
            {
                SkillEditorItem item = new SkillEditorItem();
                item.SetUp(this, skillHandler.SkillId);
                Skills.Add(item);
            }
        }

        public int GetSkillLevel(string id)
        {
            return _skillRuntimeDatabase.GetSkillLevel(id);
        }

        public void SetSkillLevel(string id, int level)
        {
            _skillRuntimeDatabase.SetSkillLevel(id, level);
        }

        public int GetSkillMaxLevel(string id)
        {
            return _skillHandlerCenter.GetSkillMaxLevel(id);
        }
    }
}
