/*
 * While this object is active, sound effects are paused and the pause dialog is shown. After 8000
 * ms it switches itself off, and OnDisable undoes both.
 */
using Undying;
using UnityEngine;

public class ChapterPerformance : MonoBehaviour
{

    private async void OnEnable()
    {
        Undying.Sound.SoundConfig.SetPauseSoundEffect(true);
        GameUI.Instance.Dialog.Show("Dialog_Pause");
        // Task.Delay counts wall-clock time, so this wait ignores Time.timeScale.
        await System.Threading.Tasks.Task.Delay(8000);
        this.gameObject.SetActive(false);
    }

    private void OnDisable()
    {
        Undying.Sound.SoundConfig.SetPauseSoundEffect(false);
        GameUI.Instance.Dialog.Hide("Dialog_Pause");
    }
}
