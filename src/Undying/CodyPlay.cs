/*
 * Cody's play kinds, where None, numbered 0, is the enum's default value.
 */
namespace Undying
{
    public enum CodyPlay
    {
        None,
        PlayMusic,
        ReadBook,
        PlayGame
    }
}
