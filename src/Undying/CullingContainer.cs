/*
 * Declares an empty class whose only member is a parameterless constructor that does nothing.
 */
namespace Undying
{
    public class CullingContainer
    {
        public CullingContainer()
        {
        }
    }
}
