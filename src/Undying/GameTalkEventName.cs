/*
 * String constants used as event keys for CallEvent; each value must equal a key in the loaded
 * talk data for its rules to be found.
 */
namespace Undying
{
    public class GameTalkEventName
    {
        public const string head_CodyAttribute_NaturalDrop = "CodyAttribute_NaturalDrop";
        public const string head_CodyAttribute_UseItem = "CodyAttribute_UseItem";
        //damage
        public const string head_CodyAttribute_ReceiveDamage_Attack = "CodyAttribute_ReceiveDamage_Attack";
        //Touch
        public const string head_TouchCody = "TouchCody";



        public const string head_AnlingAttribute_NaturalDrop = "AnlingAttribute_NaturalDrop";
        public const string head_AnlingAttribute_UseItem = "AnlingAttribute_UseItem";
        //damage
        public const string head_AnlingAttribute_ReceiveDamage_Attack = "AnlingAttribute_ReceiveDamage_Attack";
    }
}
