namespace Undying.GameCharacter
{
    public enum CodyChangeAffectionInformType
    {
        SofaGame,
        NarrativeMessage,
        Cody_PlayFail
    }
}
