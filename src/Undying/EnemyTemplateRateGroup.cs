/*
 * Serializable data for weighted enemy selection. Each cell pairs a normal template with an
 * optional poison-fog variant and a spawn weight. A drop cell pairs normal and hidden drop data,
 * and a group asset holds an array of cells.
 */
using System;
using UnityEngine;

namespace Undying
{
    [Serializable]
    public class EnemyTemplateCell
    {
        public EnemyTemplateCell(EnemyTemplate normalTemplate, EnemyTemplate poisonFogTemplate, float rate)
        {
            _template = normalTemplate;
            this.poisonFogTemplate = poisonFogTemplate;
            _rate = rate;
        }

        /// <summary>
        /// Copy constructor that copies both template references and the weight, but not
        /// _temp_rate.
        /// </summary>
        public EnemyTemplateCell(EnemyTemplateCell newCell)
        {
            _template = newCell._template;
            this.poisonFogTemplate = newCell.poisonFogTemplate;
            _rate = newCell._rate;
        }

        [SerializeField] private EnemyTemplate _template;

        [SerializeField] private EnemyTemplate poisonFogTemplate;

        [Header("此敌人出现权重")] public float _rate = 1f;

        internal float _temp_rate;

        /// <summary>
        /// The poison-fog template is returned only when one is set and inPoisonFog is true; every
        /// other case gets the normal template.
        /// </summary>
        public EnemyTemplate GetTemplate(bool inPoisonFog)
        {
            if (poisonFogTemplate == null)
            {
                return _template;
            }

            if (!inPoisonFog)
            {
                return _template;
            }

            return poisonFogTemplate;
        }
    }

    [Serializable]
    public class EnemyTemplateDropCell
    {
        [Header("掉落")] public DropData _dropData;

        public DropData _hideDropData;

        public EnemyTemplateDropCell(DropData normal, DropData hide)
        {
            _dropData = normal;
            _hideDropData = hide;
        }
    }

    [Serializable]
    [CreateAssetMenu(menuName = "Undying/Enemy/EnemyTemplateCellGroup")]
    public class EnemyTemplateCellGroup : ScriptableObject
    {
        public EnemyTemplateCell[] _cells;
    }
}
