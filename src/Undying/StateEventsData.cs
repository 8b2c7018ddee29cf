/*
 * A Unity asset holding a loop flag and a list of GameStateEvent entries, which are read back as a
 * fresh array copy.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Data/StateEvents")]
    public class StateEventsData : IGameData
    {
        public string _id;
        public bool _loop;
        public List<GameStateEvent> _events;

        public override string GetId()
        {
            return _id;
        }

        public GameStateEvent[] events => _events.ToArray();

        /// <summary>
        /// An empty _id falls back to the asset name and is written into _id, so later GetId calls
        /// return that name too.
        /// </summary>
        public string id
        {
            get
            {
                if (string.IsNullOrEmpty(_id))
                {
                    this._id = this.name;
                    return this.name;
                }

                return _id;
            }
        }
    }
}
