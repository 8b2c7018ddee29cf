using I2.Loc;
using Undying.Service;

namespace Undying
{
    /// <summary>
    /// Translation of the game's text terms into the current language.
    /// </summary>
    public static class Language
    {
        /// <summary>
        /// The term's text in the current language; a term without a translation is shown as it
        /// is.
        /// </summary>
        public static string GetTheTranslation(this string term)
        {
            if (string.IsNullOrEmpty(term))
            {
                return string.Empty;
            }

            return LocalizationManager.TryGetTranslation(term, out var translation) ? translation : term;
        }

        /// <summary>
        /// The text term of a map location's name.
        /// </summary>
        public static string GetMapKey(string locationId)
        {
            return GameLocationService.GetLocationNameTerm(locationId);
        }
    }
}
