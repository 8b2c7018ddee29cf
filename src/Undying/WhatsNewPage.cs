/*
 * A page whose only behavior of its own is closing itself on the cancel button.
 */
using MiniUI;

namespace Undying
{
    public class WhatsNewPage : UIPage
    {
        public override void OnCancelButton()
        {
            Close();
        }
    }
}
