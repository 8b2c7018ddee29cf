/*
 * Defines an empty base type for conversation instructions and a line instruction that holds its
 * text.
 */
namespace Undying
{
    public abstract class ConversationInstructionBase
    {
    }

    public class LineInstruction : ConversationInstructionBase
    {
        public string Text { get; private set; }

        public LineInstruction(string text)
        {
            Text = text;
        }
    }
}
