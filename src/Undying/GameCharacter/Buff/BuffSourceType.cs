namespace Undying.GameCharacter.Buff
{
    public enum BuffSourceType
    {
        Item,
        Symptom,
        CharacterFunction,
        Cutscene,
        // A buff given by one of Cody's sofa-play effects, by whichever name its reader uses.
        Effect,
        CodyEffectBook = Effect,
        CodySofaPlayEffect = Effect,
        SocialHealing = Effect,
        Antidote,
        OriginEffect,
        EnactingEffect,
        System
    }
}
