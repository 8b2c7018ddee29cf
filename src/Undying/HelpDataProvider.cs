/*
 * Wealth thresholds and text terms are exposed as properties that read and write straight through
 * to fields of the public data object. Serialized mission entries each pair a quest graph with an
 * id and a passed value.
 */
using System;
using UnityEngine;
using Undying;

namespace Undying
{
    public class HelpDataProvider : MonoBehaviour
    {
        /// <summary>
        /// Every property below forwards to this object, so it must be assigned before any property
        /// is used.
        /// </summary>
        public HelpData data;
        [SerializeField] MissionData[] _mission;
        [SerializeField] string _lessTextTerm;
        [SerializeField] float _lessWealthValue;
        [SerializeField] string _normalTextTerm;
        [SerializeField] float _normalWealthValue;
        [SerializeField] string _muchTextTerm;
        [SerializeField] float _muchWealthValue;
        [SerializeField] string _verymuchTextTerm;

        /// <summary>
        /// Levels pair up by name (Less, Normal, Much), while VeryMuch has only a text term and no
        /// wealth value.
        /// </summary>
        public float LessWealth
        {
            get { return data._lessWealthValue;}
            set { data._lessWealthValue = value; }
        }
        public float NormalWealth
        {
            get { return data. _normalWealthValue;}
            set { data._normalWealthValue = value;}
        }
        public float MuchWealth
        {
            get {return data._muchWealthValue;}
            set {data._muchWealthValue = value;}
        }
        public string LessText
        {
            get { return data._lessTextTerm;}
            set {data._lessTextTerm = value;}
        }
 
        public string NormalText
        {
            get {return data._normalTextTerm;}
            set {data._normalTextTerm = value;}
            
        }
        public string MuchText
        {
            get {return data._muchTextTerm;}
            set {data._muchTextTerm = value;}
            
        }
        public string VeryMuchText
        {
            get {return data._verymuchTextTerm;}
            set {data._verymuchTextTerm = value;}
        }
    }

    /// <summary>
    /// Serializable lets Unity store and edit each entry of the mission array inline in the
    /// Inspector.
    /// </summary>
    [Serializable]
    public class MissionData
    {
        public QuestGraph questGraph;
        public string missionId;
        public float passedValue;
    }
}
