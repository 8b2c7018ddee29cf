/*
 * Redeems costume codes. Init opens the shared input box, and CheckCostumeCode is the handler for
 * the submitted text. A submitted code is compared with the redemption codes of the Cody and
 * Zombie costume configs. A match is recorded in PlayerPrefs and reported with the matched costume
 * names. Any other input gets an invalid-code message. OnComplete runs after either result, while
 * cancelling the input box runs only the cancel callback.
 */
using System;
using MiniUI;
using UnityEngine;
using Language = Undying.Language;
using Undying.Costumes;
using System.Text;

public class CostumeExchangePage : UIPage
{
    private Action OnComplete;
    public void Init(string title, Action onComplete, Action onCancel)
    {
        
        // The cancel lambda closes this page, but OnComplete is not invoked on that path.
        UIManager.Instance.ShowInputBox(title, this.CheckCostumeCode, () =>
        {
            onCancel?.Invoke();
            this.Close();
        });
        OnComplete = onComplete;
        
    }

    private void CheckCostumeCode(string input)
    {
        // Runs when the input box submits, so every submission ends by closing this page and
        // showing one info box.
        if (isMatchCostumeCode(input))
        {
            // The redeemed code is stored under itself as the PlayerPrefs key. A key that exists
            // therefore means the code was redeemed.
            PlayerPrefs.SetString(input, input);
            var text = Language.GetTheTranslation("UI/CosutmeRedeem/TipCodeValid");
            var costumeName = GetNameOfCostumesMatched(input);
            // The translated text is a format string, and the costume names fill its {0} slot.
            var content = string.Format(text, costumeName);
            this.Close();
            UIManager.Instance.ShowInfoBox(content);
        }
        else
        {
            var content = Language.GetTheTranslation("UI/CosutmeRedeem/TipCodeInvalid");
            this.Close();
            UIManager.Instance.ShowInfoBox(content);
        }

        OnComplete?.Invoke();
        

    }

    /// <summary>
    /// Match test: null or empty input is rejected. Costumes without a code are skipped. The
    /// comparison is the exact, case-sensitive string equality of ==, so "abc" does not match
    /// "ABC".
    /// </summary>
    private bool isMatchCostumeCode(string inputText)
    {
        if (string.IsNullOrEmpty(inputText))
        {
            return false;
        }

        var costumesConfigCody = CostumeManager.Instance.GetCostumesConfig(CostumeCharacterType.Cody);
        var costumesConfigZombie = CostumeManager.Instance.GetCostumesConfig(CostumeCharacterType.Zombie);
        string code;
        foreach (var costume in costumesConfigCody.CostumeInfos)
        {
            code = costume.RedemptionCode;
            if (string.IsNullOrEmpty(code))
            {
                continue;
            }
            if (code == inputText)
            {
                return true;
            }
        }
        foreach (var costume in costumesConfigZombie.CostumeInfos)
        {
            code = costume.RedemptionCode;
            if (string.IsNullOrEmpty(code))
            {
                continue;
            }
            if (code == inputText)
            {
                return true;
            }
        }

        return false;
    }
    /// <summary>
    /// Appends a comma and an orange colour-tagged translated name for every matching costume in
    /// both configs. One match for a name "X" yields ",&lt;color=#ffa500ff&gt;X&lt;/color&gt;", so
    /// the result begins with a comma.
    /// </summary>
    private string GetNameOfCostumesMatched(string inputText)
    {
        var sbr = new StringBuilder();
        var costumesConfigCody = CostumeManager.Instance.GetCostumesConfig(CostumeCharacterType.Cody);
        var costumesConfigZombie = CostumeManager.Instance.GetCostumesConfig(CostumeCharacterType.Zombie);

        string code;
        foreach (var costume in costumesConfigCody.CostumeInfos)
        {
            code = costume.RedemptionCode;
            if (string.IsNullOrEmpty(code))
            {
                continue;
            }
            if (code == inputText)
            {
                sbr.Append(",");
                sbr.Append("<color=#ffa500ff>");
                sbr.Append(Language.GetTheTranslation(costume.NameTextKey));
                sbr.Append("</color>");
            }
        }
        foreach (var costume in costumesConfigZombie.CostumeInfos)
        {
            code = costume.RedemptionCode;
            if (string.IsNullOrEmpty(code))
            {
                continue;
            }
            if (code == inputText)
            {
                sbr.Append(",");
                sbr.Append("<color=#ffa500ff>");
                sbr.Append(Language.GetTheTranslation(costume.NameTextKey));
                sbr.Append("</color>");
            }
        }
        return sbr.ToString();
    }
}
