/*
 * Shows a tutorial either as a dialog or as a HUD hint. With a tutorial name, the task waits until
 * no movie is playing and no dialog is showing, then opens the tutorial dialog with that name. It
 * keeps running until that dialog closes. Without a name, it shows the chosen HUD tutorial type
 * and succeeds at once.
 */
using BehaviorDesigner.Runtime.Tasks;

namespace Undying
{
    [TaskCategory("Undying/UI")]
    public class ShowTutorial : Action
    {
        public string tutorialName;
        /// <summary>
        /// Set at each start and cleared once the dialog has been opened. This switches the updates
        /// from waiting to open the dialog to waiting for it to close.
        /// </summary>
        private bool _startShow;
        public HUD_Tutorial.TutorialType hudTutorialType;

        public override void OnStart()
        {
            this._startShow = true;
        }

        public override TaskStatus OnUpdate()
        {
            if (!string.IsNullOrEmpty(tutorialName))
            {
                if (this._startShow)
                {
                    //如果正在播放电影 则等待
                    if (MovieMask.Instance.IsMovieMode)
                        return TaskStatus.Running;
                    else if (GameUI.Instance.Dialog.ShowingDialogCount == 0)
                    {
                        GameUI.Instance.Dialog.Show("Dialog_Tutorial").SendData(tutorialName);
                        this._startShow = false;
                    }
                    return TaskStatus.Running;
                }
                else
                {
                    if (Dialog_Tutorial.instance.IsShowing)
                    {
                        return TaskStatus.Running;
                    }
                    else
                    {
                        return TaskStatus.Success;
                    }
                }

            }
            HUD_Tutorial.Instance.Show(hudTutorialType);
            return TaskStatus.Success;
        }
    }
}
