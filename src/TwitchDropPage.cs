/*
 * Runs a two-step reward redemption dialog. First an email is posted to a server that sends a
 * code; then that code is posted to fetch a list of benefit ids, whose configured items are added
 * to the public save before it is saved. Each post runs as a coroutine that signs the JSON body
 * with an app id and a key restored from config, sends signature headers, and sets _checkState to
 * Passed or Unpassed. Meanwhile an async loop animates dots on a waiting page until the state
 * leaves Checking, then reports whether it passed. Each failure shows an info box with
 * ShowEmailInput as its callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using MiniUI;
using Undying;
using Undying.Save;
using UnityEngine;
using UnityEngine.Networking;

public class TwitchDropPage : UIPage
{
	// -------------------------------------------------------------------------------------------------

	public enum CheckState
	{
		/// <summary>
		/// Checking marks a request in flight; the waiting loops keep running until a coroutine or
		/// OnDisable replaces it.
		/// </summary>
		Passed,
		Unpassed,
		Checking
	}

	[SerializeField]
	TwitchDropConfig _twitchDropConfig;
	
	[SerializeField]
	SharedSecretConfig _twitchDropSecretData;
	
	/// <summary>
	/// Created for each email in CheckEmail and given the code in CheckCode. Its JSON is the signed
	/// body of both posts.
	/// </summary>
	EmailData _userDataCache = null;
	
	private const string EmailPostUrl = "https://event.rewards.example/api/twitch/emailCode";
	private const string CodePostUrl = "https://event.rewards.example/api/twitch/getDrops";
	
	private const string msg = "UI/Setting/Reward/WaitingServer";
	
	private const string InputEmail = "UI/Setting/Reward/Input/Email";

	private const string inputCode = "UI/Setting/Reward/Input/VerificationCode";
		
	private const string wrongEmail = "UI/Setting/Reward/Error/WrongEmail";
	
	private const string waittingServer = "UI/Setting/Reward/WaitingServer";

	private const string noRewardText = "UI/Setting/Reward/Error/NoReward";

	private const string achieved = "UI/Setting/Reward/Achieved";
	
	private const string wrongCode = "UI/Setting/Reward/Error/WrongCode";
	
	private const string subTitle = "UI/Reward/EventDes";

	// -------------------------------------------------------------------------------------------------
	
	private CheckState _checkState = CheckState.Unpassed;

	// -------------------------------------------------------------------------------------------------
	// Dispose
	// -------------------------------------------------------------------------------------------------
	
	void OnDisable()
	{
		// Stops any request in flight. Its state is then set to Unpassed, so a waiting loop ends.
		StopAllCoroutines();
		if (_checkState == CheckState.Checking)
		{
			_checkState = CheckState.Unpassed;
		}
	}

	public void ShowEmailInput()
	{
		// Cancelling the email prompt closes the page, while cancelling the code prompt comes back
		// here.
		UIManager.Instance.ShowInputBox(Language.GetTheTranslation(InputEmail), CheckEmail, () => Close(), Language.GetTheTranslation(subTitle));
	}

	public void ShowCodeInput()
	{
		UIManager.Instance.ShowInputBox(Language.GetTheTranslation(inputCode), CheckCode, ShowEmailInput , Language.GetTheTranslation(subTitle));
	}


	private CommonWaitingPage _waitingPage;
	
	static Regex check = new Regex(@"^[^\s@]+@[^\s@]+\.[^\s@]+$", RegexOptions.IgnoreCase);
	
	bool IsValidEmail(string email) 
	{
		return check.IsMatch(email);
	}
	
	async void CheckEmail(string email)
	{
		if (!IsValidEmail(email))
		{
			UIManager.Instance.ShowInfoBox(LanguageService.GetTranslation(wrongEmail), ShowEmailInput);
			return;
		}
		
		_userDataCache = new EmailData(email);
		
		// Kept in a field so the coroutine can close it and the waiting loop can update its title.
		_waitingPage = UIManager.Instance.ShowWaiting(Language.GetTheTranslation(waittingServer), ShowEmailInput);
		
		var result = await CheckingEmail();
		
		// On false nothing more happens here, because the coroutine has already shown the error
		// box.
		if(result)
		{
			ShowCodeInput();
		}
	}
	
	async UniTask<bool> CheckingEmail()
	{
		_checkState = CheckState.Checking;
		
		var sb = new StringBuilder();
		
		StartCoroutine(PostEmail());

		// The state is checked only after each round of three 400 ms delays, so a reply at 500 ms
		// ends the loop at 1200 ms. Each round shows the title with one, two, then three dots.
		while (_checkState == CheckState.Checking)
		{
			sb.Clear();
			sb.Append(Undying.Language.GetTheTranslation(waittingServer));
			await Task.Delay(400);
			sb.Append( ".");
			_waitingPage.UpdateTitle(sb.ToString());

			await Task.Delay(400);
			sb.Append( ".");
			_waitingPage.UpdateTitle(sb.ToString());

			await Task.Delay(400);
			sb.Append( ".");
			_waitingPage.UpdateTitle(sb.ToString());
		}
		
		return _checkState == CheckState.Passed;
	}


	IEnumerator PostEmail()
	{
		// The key is restored once and cached in originalKey, which PostCode shares.
		if (string.IsNullOrEmpty(originalKey))
		{
			originalKey = SharedSecretConfig.RestoreOriginalKey(_twitchDropSecretData.twitchDropSharedSecret.sharedSecret);
		}
		
		var postInfo = JsonUtility.ToJson(_userDataCache);
		// The signature covers this exact JSON string, which is then sent as the UTF-8 body below,
		// so the body must not change after signing.
		var signInfo = SignatureGenerator.Generatesignature(_twitchDropSecretData.twitchDropSharedSecret.appId , postInfo, originalKey);
		
		byte[] PostDataBytes = System.Text.Encoding.UTF8.GetBytes(postInfo);

		// 创建POST请求
		using (UnityWebRequest www = new UnityWebRequest(EmailPostUrl, "POST"))
		{
			www.uploadHandler = new UploadHandlerRaw(PostDataBytes);
			www.downloadHandler = new DownloadHandlerBuffer();

			// 设置请求头
			www.SetRequestHeader("Content-Type", "application/json");
			www.SetRequestHeader("Va-App-Id", _twitchDropSecretData.twitchDropSharedSecret.appId);
			www.SetRequestHeader("Va-Nonce", signInfo.nonce);
			www.SetRequestHeader("Va-Signature", signInfo.signature);
			www.SetRequestHeader("Va-Timestamp", signInfo.timestamp);
			www.SetRequestHeader($"va-lang", LanguageService.GetCurrentGameLanguage().ToString());

			yield return www.SendWebRequest();
			
			_waitingPage.Close();
			
			// A non-empty error covers network and HTTP failures, and in that case the reply body
			// is not parsed.
			if (!string.IsNullOrEmpty(www.error))
			{
				_checkState = CheckState.Unpassed;
				UIManager.Instance.ShowInfoBox(LanguageService.GetTranslation("UI/Setting/Reward/Error/Unknown"), ShowEmailInput);
			}
			else
			{
				var result = JsonUtility.FromJson<ResultData>(www.downloadHandler.text);

				string tip = "";
				
				// Code 0 passes, 5003 means a rejected email, and any other code is reported as
				// unknown.
				switch (result.code)
				{
					case 0:
						// success
						_checkState = CheckState.Passed;
						break;
					
					case 5003:
						tip = LanguageService.GetTranslation(wrongEmail);
						_checkState = CheckState.Unpassed;
						break;
					
					default:
						tip = LanguageService.GetTranslation("UI/Setting/Reward/Error/Unknown");
						_checkState = CheckState.Unpassed;
						break;
				}

				if (_checkState == CheckState.Unpassed)
				{
					UIManager.Instance.ShowInfoBox(tip, ShowEmailInput);
				}
			}
		}
	}

	/// <summary>
	/// Empty until the first post restores the key, then reused by later posts.
	/// </summary>
	string originalKey;

	private TwitchDropResult twitchDropResult;
	
	async public void CheckCode(string code)
	{
		_userDataCache.code = code;
		// Cleared so GetRewards never reads a previous reply.
		twitchDropResult = null;

		_waitingPage = UIManager.Instance.ShowWaiting(Language.GetTheTranslation(waittingServer), ShowCodeInput);

		var result = await CheckingCode();
		
		if(result)
		{
			GetRewards();
		}
	}
	
	async UniTask<bool> CheckingCode()
	{
		_checkState = CheckState.Checking;
		
		var sb = new StringBuilder();
		
		StartCoroutine(PostCode());

		while (_checkState == CheckState.Checking)
		{
			sb.Clear();
			sb.Append(Undying.Language.GetTheTranslation(waittingServer));
			await Task.Delay(400);
			sb.Append( ".");
			_waitingPage.UpdateTitle(sb.ToString());

			await Task.Delay(400);
			sb.Append( ".");
			_waitingPage.UpdateTitle(sb.ToString());

			await Task.Delay(400);
			sb.Append( ".");
			_waitingPage.UpdateTitle(sb.ToString());
		}
		
		return _checkState == CheckState.Passed;
	}


	IEnumerator PostCode()
	{
		var postInfo = JsonUtility.ToJson(_userDataCache);
		if (string.IsNullOrEmpty(originalKey))
		{
			originalKey = SharedSecretConfig.RestoreOriginalKey(_twitchDropSecretData.twitchDropSharedSecret.sharedSecret);
		}
		var signInfo = SignatureGenerator.Generatesignature(_twitchDropSecretData.twitchDropSharedSecret.appId , postInfo, originalKey);
		
		// The upload handler that Post creates is replaced a few lines below with the raw UTF-8
		// bytes of postInfo, the same string that was signed.
		using (UnityWebRequest www = UnityWebRequest.Post(CodePostUrl, postInfo))
		{
			// 设置请求头
			www.SetRequestHeader("Content-Type", "application/json");
			www.SetRequestHeader("Va-App-Id", _twitchDropSecretData.twitchDropSharedSecret.appId);
			www.SetRequestHeader("Va-Nonce", signInfo.nonce);
			www.SetRequestHeader("Va-Signature", signInfo.signature);
			www.SetRequestHeader("Va-Timestamp", signInfo.timestamp);
			www.SetRequestHeader($"va-lang", LanguageService.GetCurrentGameLanguage().ToString());
			// 设置请求数据
			www.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(postInfo));
			
			// 发送请求
			yield return www.SendWebRequest();
			
			// 关闭等待窗口
			_waitingPage.Close();

			if (!string.IsNullOrEmpty(www.error))
			{
				UnityEngine.Debug.Log(www.error); // 处理错误
				_checkState = CheckState.Unpassed;
				UIManager.Instance.ShowInfoBox("未知错误", ShowEmailInput);
			}
			else
			{
				string responseText = www.downloadHandler.text;
				twitchDropResult = JsonUtility.FromJson<TwitchDropResult>(responseText);

				if (twitchDropResult.benefits != null)
				{
					UnityEngine.Debug.Log($"获取到的奖励数量为{twitchDropResult.benefits.Length}");
				}

				string tip = "";
				
				// Code 0 passes; 5004, 5005 and 5006 map to the wrong-code, drop-failure and
				// bind-error texts; any other code is reported as unknown.
				switch (twitchDropResult.code)
				{
					case 0:
						// success
						_checkState = CheckState.Passed;
						UnityEngine.Debug.Log($"领取成功");
						break;
					
					case 5004:
						tip = LanguageService.GetTranslation(wrongCode);
						_checkState = CheckState.Unpassed;
						break;
					
					
					case 5005:
						tip = LanguageService.GetTranslation("UI/Setting/Reward/Error/GetDropFailed");
						_checkState = CheckState.Unpassed;
						break;
					
					
					case 5006:
						tip = LanguageService.GetTranslation("UI/Setting/Reward/Error/BindError");
						_checkState = CheckState.Unpassed;
						break;
					
					default:
						tip = LanguageService.GetTranslation("UI/Setting/Reward/Error/Unknown");
						_checkState = CheckState.Unpassed;
						break;
				}
				
				if (_checkState == CheckState.Unpassed)
				{
					UIManager.Instance.ShowInfoBox(tip, ShowEmailInput);
				}
			}
		}

	}

	
	void GetRewards()
	{
		// Runs only after the code check passed. An empty benefits array shows the no-reward box,
		// whose callback closes the page.
		if (twitchDropResult.benefits.Length == 0)
		{
			// no reward
			UIManager.Instance.ShowInfoBox(Language.GetTheTranslation(noRewardText), Close);
			UnityEngine.Debug.Log("没有可领取的奖励");
		}
		else
		{
			foreach (var benifit in twitchDropResult.benefits)
			{
				// A fresh list is made for each benefit, so each id's items are stored under that
				// id.
				var list = new List<Undying.Item.ItemInfo>();
				var twitchDrop = _twitchDropConfig.GetTwitchDropByBenefitId(benifit);
				if (twitchDrop == null)
				{
					// An unknown benefit id is skipped, and later benefits are still added.
					continue;
				}
				
				for (int i = 0; i < twitchDrop.Items.Length; i++)
				{
					list.Add(new Undying.Item.ItemInfo{itemId = twitchDrop.Items[i].ItemId,count  = twitchDrop.Items[i].Count , endurance = twitchDrop.Items[i].Endurance});
				}
				
				PublicSave.Instance.AddTwitchDropRewards(benifit, list);
				UnityEngine.Debug.Log($"TwitchDrop奖励添加{list}");
			}
			UnityEngine.Debug.Log($"领取奖励");
			// Saved once, after all benefits have been added.
			PublicSaveService.Save();
			// show
			UIManager.Instance.ShowInfoBox(Language.GetTheTranslation(achieved), Close);
		}
		
	}
	
	/// <summary>
	/// JsonUtility matches these public fields by name when it writes the request body.
	/// </summary>
	class EmailData
	{
		public string email;
		public string code;

		public EmailData(string email)
		{
			this.email = email;
		}
	}
	
	/// <summary>
	/// Reply of the email post; only code is read.
	/// </summary>
	class ResultData
	{
		public int code;
		public string msg;
	}
	
	
	/// <summary>
	/// Reply of the code post; benefits holds the ids that are looked up in _twitchDropConfig.
	/// </summary>
	class TwitchDropResult
	{
		public int code;
		public string[] benefits;
		public string msg;
	}
	
	
	// -------------------------------------------------------------------------------------------------
}
