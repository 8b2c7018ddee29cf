/*
 * Bolt unit that collects fourteen inputs describing an NPC into a new NpcCharacteristics, built
 * on each read of the result output. Each port key comes from nameof of its field, and the port's
 * type is inferred from its default value: GenderType, bool, string, BaseType, CampType or int.
 */
using Bolt;
using Ludiq;
using Undying.Item;

namespace Undying
{
    public class CreateNpcCharacteristics : Unit
    {
        public ValueInput gender;
        public ValueInput isRandomName;
        public ValueInput preNameTerm;
        public ValueInput baseNameTerm;
        public ValueInput nameTerm;
        public ValueInput skinId;
        public ValueInput weaponId;
        public ValueInput tradeConfigId;
        public ValueInput talkConfigId;
        public ValueInput demandItemType;
        public ValueInput hostile;
        public ValueInput camp;
        public ValueInput maxHp;
        public ValueInput isBagGuy;

        [DoNotSerialize]
        public ValueOutput result { get; private set; }

        protected override void Definition()
        {
            // Defaults when a port is unconnected: GenderType.None and CampType.None, false for
            // every flag, empty strings for the name terms and ids, BaseType.Food for the demand
            // type and 100 for maxHp.
            gender = ValueInput(nameof(gender), GenderType.None);
            isRandomName = ValueInput(nameof(isRandomName), false);
            preNameTerm = ValueInput(nameof(preNameTerm), string.Empty);
            baseNameTerm = ValueInput(nameof(baseNameTerm), string.Empty);
            nameTerm = ValueInput(nameof(nameTerm), string.Empty);
            skinId = ValueInput(nameof(skinId), string.Empty);
            weaponId = ValueInput(nameof(weaponId), string.Empty);
            tradeConfigId = ValueInput(nameof(tradeConfigId), string.Empty);
            talkConfigId = ValueInput(nameof(talkConfigId), string.Empty);
            demandItemType = ValueInput(nameof(demandItemType), BaseType.Food);
            hostile = ValueInput(nameof(hostile), false);
            camp = ValueInput(nameof(camp), CampType.None);
            maxHp = ValueInput(nameof(maxHp), 100);
            isBagGuy = ValueInput(nameof(isBagGuy), false);

            result = ValueOutput<NpcCharacteristics>(nameof(result), GetValue);
        }

        private NpcCharacteristics GetValue(Flow flow)
        {
            // Two inputs feed fields with other names: hostile sets hostileAtFirst and isBagGuy
            // sets isBadGuyAtFirst; every other field takes the port of the same name.
            return new NpcCharacteristics
            {
                gender = flow.GetValue<GenderType>(gender),
                isRandomName = flow.GetValue<bool>(isRandomName),
                preNameTerm = flow.GetValue<string>(preNameTerm),
                baseNameTerm = flow.GetValue<string>(baseNameTerm),
                nameTerm = flow.GetValue<string>(nameTerm),
                skinId = flow.GetValue<string>(skinId),
                weaponId = flow.GetValue<string>(weaponId),
                tradeConfigId = flow.GetValue<string>(tradeConfigId),
                talkConfigId = flow.GetValue<string>(talkConfigId),
                demandItemType = flow.GetValue<BaseType>(demandItemType),
                hostileAtFirst = flow.GetValue<bool>(hostile),
                camp = flow.GetValue<CampType>(camp),
                maxHp = flow.GetValue<int>(maxHp),
                isBadGuyAtFirst = flow.GetValue<bool>(isBagGuy),
            };
        }
    }
}
