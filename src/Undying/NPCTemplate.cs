/*
 * Effect lookup. _FX maps ids to FXCell entries, and each FXCell yields a Transform either from a
 * named pool or by instantiating its source prefab.
 */
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Undying.Item;


namespace Undying
{
    
    public class FXCell
    {
        public bool _isPool;
        public string _fxId;
        
        public const string FXPoolsId = "FXPools";
        
        private SF.Prefabs _fxPrefabs;
        
        public GameObject _srcPrefab;

        internal Transform GetInstance()
        {
            if (_isPool)
            {
                // The pool entry for _fxId under FXPoolsId is looked up once and cached. clear
                // drops the cache, so the next call looks it up again.
                if (_fxPrefabs == null)
                {
                    _fxPrefabs = SF.SPools.Pools[FXPoolsId][_fxId];
                }
                return _fxPrefabs.Obtain(null, default);
            }
            else
            {
                return UnityEngine.Object.Instantiate(_srcPrefab).transform;
            }
        }

        public void clear()
        {
            _fxPrefabs = null;
        }
    }
    
    public class _FX
    {
        internal System.Collections.Generic.Dictionary<string, FXCell> _dict = new System.Collections.Generic.Dictionary<string, FXCell>();

        public FXCell this[string id]
        {
            get
            {
                // An unknown id throws KeyNotFoundException from the dictionary.
                return _dict[id];
            }
        }

        public Transform Get(string id)
        {
            return _dict[id].GetInstance();
        }
    }
}
