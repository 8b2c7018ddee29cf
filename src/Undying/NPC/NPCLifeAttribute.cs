/*
 * Runtime life attribute, named "life", that holds HP seeded from the config and raises
 * AttributeChanged when damage lands.
 */
using System;

namespace Undying.NPC
{
    public class NPCLifeAttribute : INPCAttribute
    {
        private NPCLifeData _data;

        private float _hp;
        private float _hpMax;

        public float HP => _hp;

        public float HPMax => _hpMax;

        public event Action AttributeChanged;
        private float _tough; 

        public float Tough
        {
            get { return _tough; }
            set { _tough = value; }
        }

        private float _armor;

        public float Armor
        {
            get { return _armor; }
            set { _armor = value; }
        }


        public string GetName()
        {
            return "life";
        }

        public void Init(INPCData data)
        {
            if (data is NPCLifeData lifeData)
            {
                _data = lifeData;
                _hp = _data.Hp;
                // Max HP also comes from Hp, so the config's caps are not used here; data that is
                // not life data leaves HP at 0.
                _hpMax = _data.Hp;
            }

            _tough = 0;
        }

        public void OnDamage(float damageValue)
        {
            // Zero or negative damage returns without raising AttributeChanged, so healing cannot
            // pass through this method.
            if (damageValue <= 0)
            {
                return;
            }
            
            _hp -= damageValue;
            // Floors HP at zero: with HP at 30, a hit of 50 gives -20, which is stored as 0.
            if (_hp <= 0)
            {
                _hp = 0;
            }

            AttributeChanged?.Invoke();
        }
    }
}
