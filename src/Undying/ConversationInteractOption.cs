/*
 * Holds one selectable conversation option: its display text, the name of the node to jump to, an
 * icon name, two callbacks, and an empty PreConvert hook.
 */
using System;

namespace Undying
{
    /// <summary>
    /// 对话时候可选的交互选项.和.Yarn脚本中的UI绑定.
    /// </summary>
    public class ConversationInteractOption : IConversationInteractOption
    {
        public string Text { get; set; }
        public string jumpToNode { get; set; }
        public string iconName { get; set; }
        
        public Action ActionImmediately { get; set; }
        public Action ActionAfterDialogueComplete { get; set; }
        
        public void PreConvert()
        {
            
        }
    }
}
