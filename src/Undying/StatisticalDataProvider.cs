/*
 * Two abstract ScriptableObject bases whose subclasses return either a pair of strings or a string
 * with a string-to-int dictionary.
 */
using System.Collections.Generic;
using Undying;
using UnityEngine;

namespace Undying {
    public abstract class StatisticalDataProvider : ScriptableObject
    {
        public abstract (string, string) GetDataString();
    }
    
    public abstract class StatisticalDatasProvider : ScriptableObject
    {
        public abstract (string, Dictionary<string, int>) GetDataString();
    }

}
