/*
 * Builds a localized interaction prompt from a translation term whose text is a format string, and
 * caches it. Each setter stores a changed value and rebuilds the cached text. Setting an equal
 * value does nothing, and nothing is built until Term is non-null.
 */
using Undying.GameCharacter.Player;
using Undying.Service;

namespace Undying
{
    public class InteractTipGenerator
    {
        private MemberType _memberType = MemberType.None;
        private string _term = null;
        private bool _isHold;

        private string _cachedResult = null;

        public MemberType MemberType
        {
            get => _memberType;
            set
            {
                if (value == _memberType) return;

                _memberType = value;
                Refresh();
            }
        }

        public string Term
        {
            get => _term;
            set
            {
                if (value == _term) return;

                _term = value;
                Refresh();
            }
        }

        public bool IsHold
        {
            get => _isHold;
            set
            {
                if (value == _isHold) return;

                _isHold = value;
                Refresh();
            }
        }

        public string Result => _cachedResult;

        /// <summary>
        /// The translated Term's {0} slot gets an empty string when MemberType equals the main
        /// player's member type, and the translated partner title otherwise. E.g. a Cody main
        /// player with MemberType None inserts the PartnerTitle_Anling text. A hold interaction is
        /// prefixed with the Interact_NeedHold text. The main player is read only here, so Result
        /// does not follow later changes to it until a property changes.
        /// </summary>
        private void Refresh()
        {
            if (_term == null) return;

            var format = LanguageService.GetTranslation(Term);
            var otherName = LanguageService.GetTranslation(GetRoleTerm(MemberType));
            var isSelf = (CharacterService.GetMainPlayer() as IPlayer)?.GetMemberType() ?? MemberType.None;
            _cachedResult = string.Format(format, isSelf == _memberType ? string.Empty : otherName);
            _cachedResult = _isHold ? (LanguageService.GetTranslation("Interact_NeedHold") + _cachedResult) : _cachedResult;
        }

        /// <summary>
        /// None and any value without its own case both map to the Anling title; only Cody has a
        /// separate term.
        /// </summary>
        private string GetRoleTerm(MemberType memberType)
        {
            switch (memberType)
            {
                case MemberType.None:
                    return "PartnerTitle_Anling";
                case MemberType.Cody:
                    return "PartnerTitle_Cody";
                default:
                    return "PartnerTitle_Anling";
            }
        }
    }
}
