/*
 * Three affection inform types, numbered 0 to 2 in the order listed.
 */
namespace Undying
{
    public enum CodyChangeAffectionInformType
    {
        SofaGame,
        NarrativeMessage,
        Cody_PlayFail
    }
}
