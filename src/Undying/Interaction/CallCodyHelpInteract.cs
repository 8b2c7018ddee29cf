/*
 * Lets the main player ask the partner to assist the command the main player is running.
 * CheckInteract accepts only when the partner has no assist target yet and the main player's
 * running command is assistable, of a kind the partner has the skill to help with. On success it
 * stores the command id and maps it to the assist interact id that ButtonString and Description
 * read. OnCodyInteract passes the main player's current assistable command to BeRequestAssist.
 * BusyCanInteract is overridden to true, which matches a check that only succeeds while a
 * main-player command is running.
 */
using System.Threading;
using Undying.Actor;
using Undying.GameCharacter;
using Undying.Service;
using CharService = Undying.Service.CharacterService;

namespace Undying.Interaction
{
    public class CallCodyHelpInteract : CallCodyInteractBase
    {
        /// <summary>
        /// Holds the CommandId of the last accepted command and is used only to derive
        /// _assistInteractId.
        /// </summary>
        private string _mainPlayerInteractId;
        /// <summary>
        /// Null until the first successful CheckInteract, so ButtonString and Description rely on
        /// that call having run.
        /// </summary>
        private string _assistInteractId;

        protected override string ButtonString => InteractService.GetMainPlayerInteractButton(_assistInteractId);
        
        // 文案
        public override string Description => LanguageService.GetTranslation(InteractService.GetInteractDescriptionTerm(_assistInteractId));
        
        public override bool BusyCanInteract => true;

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            var mCharacter = CharService.GetMainPlayer();
            // A partner that already has an AssistTargetCommand cannot be asked again.
            if (CharService.GetPartnerPlayer() is IPartnerCody pCody && pCody.AssistTargetCommand == null)
            {
                var mCommand = mCharacter.CurrentCommand;
                if (mCommand != null && mCommand.Running)
                {
                    var command = mCharacter.CurrentCommand;
                    if (command is IAssistableCommand assistCommand && assistCommand.Assistable)
                    {
                        // Each case rejects the command when the partner lacks the matching assist
                        // skill. Command kinds not listed here are accepted, as are craft platform
                        // types and work types not listed.
                        switch (command)
                        {
                            // craft
                            case MainCharacterCraftCommand craftCommand:
                                // Only Tool and Medicine platforms are gated; a Food platform, for
                                // example, passes whatever the partner's skills.
                                switch (craftCommand.PlatformType)
                                {
                                    case CraftPlatformType.Tool when !CodyService.CanAssistCraftTool:
                                        return false;
                                    case CraftPlatformType.Medicine when !CodyService.CanAssistCraftMedicine:
                                        return false;
                                }
                                break;
                            case CookCommand cookCommand:
                                // Cooking water needs the clean-water skill; any other cooking
                                // needs the cook skill.
                                if (ItemService.CheckIsWater(cookCommand.CraftingItemId))
                                {
                                    if (!CodyService.CanAssistCleanWater)
                                    {
                                        return false;
                                    }
                                }
                                else if (!CodyService.CanAssistCook)
                                {
                                    return false;
                                }
                                break;
                            case MainPlayerDisassembleCommand disassembleCommand:
                                switch (disassembleCommand.CurrentWorkType)
                                {
                                    case WorkType.Disassemble when !CodyService.CanAssistDisassemble:
                                        return false;
                                    case WorkType.Mend when !CodyService.CanAssistFixItem:
                                        return false;
                                    case WorkType.Enhance when !CodyService.CanAssistEnhanceItem:
                                        return false;
                                }
                                break;
                            case RepairCommand when !CodyService.CanAssistRepair:
                                return false;
                            // The two labels share one return. A DowngradeCommand is rejected only
                            // without the downgrade skill, and a RemoveFixCommand only without the
                            // demolition skill.
                            case DowngradeCommand when !CodyService.CanAssistDowngrade:
                            case RemoveFixCommand when !CodyService.CanAssistDemolition:
                                return false;
                        }
                        
                        _mainPlayerInteractId = assistCommand.CommandId;
                        _assistInteractId = GetAssistInteractId(_mainPlayerInteractId);
                        return true;
                    }
                }
            }

            return false;
        }

        protected override void OnCodyInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            var mCharacter = CharService.GetMainPlayer();
            if (CharService.GetPartnerPlayer() is IPartnerCody pCody)
            {
                // CheckInteract is not re-run here, so the skill and AssistTargetCommand checks
                // are only those made when the prompt was offered.
                if (mCharacter.CurrentCommand is IAssistableCommand assistCommand)
                {
                    pCody.BeRequestAssist(assistCommand);
                }
            }
        }

        /// <summary>
        /// Maps the main player's command id to a partner-help interact id. Fix and Enhance both
        /// map to the fix-help id. The three craft platform ids map to the craft-help id, and
        /// Disassemble has its own id. Any other id falls back to the fix-help id. Example:
        /// "InteractData_Op_Plat_Med" gives "InteractData_Craft_CodyHelp".
        /// </summary>
        private string GetAssistInteractId(string mainPlayerInteractId)
        {
            string id = string.Empty;
            switch (mainPlayerInteractId)
            {
                case "InteractData_Op_Plat_Fix":
                    id = "InteractData_Fix_CodyHelp";
                    break;
                case "InteractData_Op_Plat_Enhance":
                    id = "InteractData_Fix_CodyHelp";
                    break;
                case "InteractData_Op_Plat_Tool":
                case "InteractData_Op_Plat_Food":
                case "InteractData_Op_Plat_Med":
                    
                    id = "InteractData_Craft_CodyHelp";
                    break;
                case "InteractData_Op_Plat_Disassemble":
                    id = "InteractData_Disassemble_CodyHelp";
                    break;
                default:
                    id = "InteractData_Fix_CodyHelp";
                    break;
            }

            return id;
        }
    }
}
