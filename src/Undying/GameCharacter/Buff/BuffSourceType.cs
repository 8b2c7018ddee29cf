namespace Undying.GameCharacter.Buff
{
    public enum BuffSourceType
    {
        Item,
        Symptom,
        CharacterFunction,
        Cutscene,
        CodyEffectBook,
        Antidote,
        CodySofaPlayEffect,
        Effect,
        SocialHealing,
        OriginEffect,
        EnactingEffect,
        System
    }
}
