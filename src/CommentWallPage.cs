/*
 * Runs a bullet-comment wall. It gets a bearer token, either cached by AntiCracking or from a
 * signed login request, downloads the approved notes, and after the tutorial closes it repeatedly
 * floats them as pooled CommentItem objects across a lane grid. The player can post one comment
 * per cooldown period and like notes. Every request signs its exact JSON body with
 * SignatureGenerator using the restored shared key and sends the shared headers plus the cached
 * token. Update runs the cooldown gate, the background swap timer and the background sizing each
 * frame. Closing or changing language empties the wall and stops every coroutine, including the
 * swap, so the swap handle is cleared with them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Cysharp.Threading.Tasks;
using MiniUI;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using Undying;
using Undying.Service;

public class CommentWallPage : MiniUI.UIPage
{
    /// <summary>
    /// Parent of every spawned comment: its rect width feeds the lane width,
    /// ReturnAllCommentsToPool searches its children, and its size drives the background picture
    /// fitting.
    /// </summary>
    [SerializeField] private RectTransform background;

    /// <summary>
    /// Pool that hands out and takes back comment objects under the "Comment" key, both in
    /// GenerateComment and in ReturnAllCommentsToPool.
    /// </summary>
    [SerializeField] private GameObjectPooler commentObjectPooler;

    /// <summary>
    /// Supplies the appId header and the stored secret; the secret passes through
    /// SharedSecretConfig.RestoreOriginalKey before any signature is made.
    /// </summary>
    [SerializeField] private SharedSecretConfig secretData;

    [SerializeField] private InputField inputField;

    [SerializeField] private Transform hoveredCommentRoot;

    /// <summary>
    /// SwapBackGround indexes elements 0 and 1 directly, so the array needs at least two images;
    /// FixBackgroundWidthAndHeight resizes every element.
    /// </summary>
    [SerializeField] private Image[] backgroundPicture;
    
    /// <summary>
    /// World-space anchors: top and bottom bound the lane area vertically, and right and left are
    /// the start and end x handed to each CommentItem.
    /// </summary>
    [SerializeField] private Transform topAnchor;

    [SerializeField] private Transform bottomAnchor;

    [SerializeField] private Transform leftAnchor;

    [SerializeField] private Transform rightAnchor;

    [SerializeField] private Button selectLanguage;

    [SerializeField] private CommentWallSelectLanguagePage selectlanguagePage;
    
    [SerializeField] private CommentWallTutorial tutorialPage;

    [Header("背景相关配置")] 
    [SerializeField] private Sprite[] backGroundSprites;
    
    /// <summary>
    /// Seconds of unscaled time between background swaps; copied into tempIntervalTime by Init and
    /// again after each swap.
    /// </summary>
    [SerializeField] private float intervalTime;
    
    [Header("配置")]
    [SerializeField] private int coolDown;

    /// <summary>
    /// Seconds to wait after a full pass over the notes before SubmitComment starts the next pass.
    /// </summary>
    [SerializeField] private int commentRainIntervalTime;

    /// <summary>
    /// Base gap between spawns; each wait is duration times a random factor from 1 to 2, so 2 gives
    /// 2 to 4 seconds.
    /// </summary>
    [SerializeField] private float duration;

    [SerializeField] private float speed;

    /// <summary>
    /// How many recently used lanes are kept out of the next pick; GenerateComment lowers it to one
    /// less than the lane count when it is larger.
    /// </summary>
    [SerializeField] private int usedLinesLength;

    /// <summary>
    /// FIFO of recently used lane indexes, shared by all GenerateComment calls and kept across
    /// passes.
    /// </summary>
    private Queue<int> usedLines = new Queue<int>();

    /// <summary>
    /// Picks both the login payload and the base URL; Awake sets it before any request runs.
    /// </summary>
    private UserType userType;

    [SerializeField] private InputActionProperty  submitComment;
    
    [SerializeField] private InputActionProperty  quit;

    /// <summary>
    /// Recomputed by every GenerateComment call from the background rect, the parent scale and the
    /// anchors.
    /// </summary>
    private float _bgWidth;

    private float _bgHeight;

    /// <summary>
    /// Notes from the last successful download; Init downloads again when it is null or empty, and
    /// likes are updated in place by MarkCommentsCacheCommanded.
    /// </summary>
    private BulletComment[] _approvedComments;

    /// <summary>
    /// The player's own note as the server returned it; it may be null or have empty content when
    /// the server has none.
    /// </summary>
    private BulletComment _myComment;

    private UserData _userData;

    /// <summary>
    /// Cached result of RestoreOriginalKey, filled lazily by whichever request runs first.
    /// </summary>
    private string _originalKey;

    /// <summary>
    /// Base URL set by UserLogin or DownloadComment; UploadComment and CommandComment read it
    /// without setting it, so a download must have run first.
    /// </summary>
    private string _requestURL;

    /// <summary>
    /// Bearer token; code 4005 clears it so the next Init goes through login again.
    /// </summary>
    private string _tokenCache;

    private const string onLineFormalURL = "https://event.comment-wall.example";

    private const string localTestURL = "https://apitest.comment-wall.example";

    /// <summary>
    /// Countdown in seconds to the next background swap, decremented in AutoSwapBackground.
    /// </summary>
    private float tempIntervalTime;

    /// <summary>
    /// Swap counter; modulo the sprite count it picks the next sprite, and Init resets it to 1.
    /// </summary>
    private int changeBgTimes;
    
    /// <summary>
    /// Non-null while a swap coroutine runs, which stops AutoSwapBackground from starting another.
    /// </summary>
    private Coroutine swapImageCoroutine;

    private void Awake()
    {
        userType = UserType.steam;

        selectLanguage.onClick.AddListener(() =>
        {
            // The language page is given OnLanguageChanged as its callback, which expects "All",
            // "Current" or "Others".
            selectlanguagePage.OnOpen(OnLanguageChanged);
        });
    }

    private void OnEnable()
    {
        // 启用 Input Action
        submitComment.action.performed += SendComment;
        submitComment.action.Enable();
        // The quit binding uses the OnClose overload that takes a callback context.
        quit.action.performed += OnClose;
        quit.action.Enable();
    }

    private void OnDisable()
    {
        // Removes exactly the handlers added in OnEnable, so repeated enable and disable cycles do
        // not stack subscriptions.
        submitComment.action.performed -= SendComment;
        submitComment.action.Disable();
        quit.action.performed -= OnClose;
        quit.action.Disable();
    }

    private void Update()
    {
        // Runs every frame, so the input field's enabled state and the countdown placeholder
        // always track the saved last comment time.
        CheckInputCoolDown();
        AutoSwapBackground();
        FixBackgroundWidthAndHeight();
    }

    /// <summary>
    /// Three paths lead to the tutorial, whose close callback starts SubmitComment with no filter.
    /// With no token it logs in and downloads; with a token but no cached notes it only downloads;
    /// with both it reuses the cache. A failed login or download stops there, since the failing
    /// request has already shown its own message. The swap counter and timer are reset on every
    /// path, so with three sprites the swaps go through indexes 1, 2, 0, 1.
    /// </summary>
    public async void Init()
    {
        if (string.IsNullOrEmpty(_tokenCache))
        {
            if (await UserLogin())
            {
                var tempResult = await DownloadComment();
                if (tempResult == null)
                {
                    Debug.Log("弹幕加载失败");
                }
                else
                {
                    _approvedComments = tempResult.approvedNotes;
                    _myComment = tempResult.myNote;
                    tutorialPage.Show(() =>
                    {
                        StartCoroutine(SubmitComment());
                    });
                }
            }      
        }
        else if (_approvedComments == null || _approvedComments.Length == 0)
        {
            var tempResult = await DownloadComment();
            if (tempResult == null)
            {
                Debug.Log("弹幕加载失败");
            }
            else
            {
                _approvedComments = tempResult.approvedNotes;
                _myComment = tempResult.myNote;  
                tutorialPage.Show(() =>
                {
                    StartCoroutine(SubmitComment());
                });
            }
        }
        else
        {
            tutorialPage.Show(() =>
            {
                StartCoroutine(SubmitComment());
            });
        }
        
        changeBgTimes = 1;
        tempIntervalTime = intervalTime;
    }

    /// <summary>
    /// Called by the quit input action.
    /// </summary>
    private void OnClose(InputAction.CallbackContext context)
    {
        ReturnAllCommentsToPool();
        StopAllCoroutines();
        // StopAllCoroutines also stops a running swap, but the handle would stay non-null, and
        // AutoSwapBackground would then never start another swap.
        swapImageCoroutine = null;
        Close();
    }

    /// <summary>
    /// Overload passed as the close callback of the error info boxes.
    /// </summary>
    private void OnClose()
    {
        ReturnAllCommentsToPool();
        StopAllCoroutines();
        swapImageCoroutine = null;
        Close();
    }

    private void ReturnAllCommentsToPool()
    {
        // Gathers the CommentItem components under the background, using the default search
        // without the includeInactive flag.
        var allComments = background.GetComponentsInChildren<CommentItem>();
        for (int i = 0; i < allComments.Length; i++)
        {
            commentObjectPooler.ReturnToPool(allComments[i].gameObject, "Comment");
        }
    }

    #region HTTPRequest

    /// <summary>
    /// The nonce, signature and timestamp must all come from the single SignInfo made for this
    /// request's body; va-lang carries the current game language name.
    /// </summary>
    private void SetRequestHeader(UnityWebRequest request, SignatureGenerator.SignInfo signInfo)
    {
        request.SetRequestHeader("Content-Type", "application/json");
        request.SetRequestHeader("Va-App-Id", secretData.CommentWallSharedSecret.appId);
        request.SetRequestHeader("Va-Nonce", signInfo.nonce);
        request.SetRequestHeader("Va-Signature", signInfo.signature);
        request.SetRequestHeader("Va-Timestamp", signInfo.timestamp);
        request.SetRequestHeader("va-lang", LanguageService.GetCurrentGameLanguage().ToString());
    }
    
    /// <summary>
    /// Returns true once _tokenCache holds a token. Every failure shows a message box whose
    /// callback closes the page, and returns false.
    /// </summary>
    private async UniTask<bool> UserLogin()
    {
        // 因本地已经保存了一次Token，就直接用,若需及时更新则删掉
        if (AntiCracking.Instance != null && !string.IsNullOrEmpty(AntiCracking.Instance.Token))
        {
            // This early return skips setting _requestURL, which stays null until DownloadComment
            // fills it.
            _tokenCache = AntiCracking.Instance.Token;
            return true;       
        }
        
        try
        {
            // Created on the first login attempt and reused by later ones.
            if(_userData == null) _userData = new UserData();
            switch (userType)
            {
                case UserType.steam:
                case UserType.stove:
                    // The tuple's first, second and third items go into SetUserData as id, user
                    // name and ticket.
                    var userinfo = PlatformService.GetLoginUserData();
                    _userData.SetUserData(userinfo.Item1, userType.ToString(), userinfo.Item2, userinfo.Item3);
                    _requestURL = onLineFormalURL;
                    break;
                case UserType.dev:
                    // The dev path identifies by device id with an empty name and ticket, and uses
                    // the test URL.
                    _userData.SetUserData(SystemInfo.deviceUniqueIdentifier, userType.ToString(), "", "");
                    _requestURL = localTestURL;
                    break;
            }

            // This exact string is both signed and sent, so the two must not be built separately.
            var userDataJson = JsonUtility.ToJson(_userData);
            Debug.Log("登录请求信息：" + _userData.userType + "," + _userData.externalId);

            if (string.IsNullOrEmpty(_originalKey))
            {
                // The key is restored once and then cached for every later request.
                _originalKey = SharedSecretConfig.RestoreOriginalKey(secretData.CommentWallSharedSecret.sharedSecret);
            }
            SignatureGenerator.SignInfo signInfo = SignatureGenerator.Generatesignature(secretData.CommentWallSharedSecret.appId, userDataJson, _originalKey);
            string loginURL = _requestURL + "/api/user/login";
            using UnityWebRequest request = UnityWebRequest.Post(loginURL, userDataJson);
            // Replaces the handler that Post built from the string, so the body is the exact UTF-8
            // of the JSON that was signed.
            request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(userDataJson));
            SetRequestHeader(request, signInfo);
            await request.SendWebRequest();
            
            // A transport-level error, with no parsed result, gets the generic network warning.
            if (!string.IsNullOrEmpty(request.error))
            {
                Debug.Log(request.error);
                string warningStr = LanguageService.GetTranslation("UI/CommentWall/Warning/Net_01");
                MiniUI.UIManager.Instance.ShowInfoBox(warningStr, OnClose);
                return false;
            }

            LoginResultData loginResult = JsonUtility.FromJson<LoginResultData>(request.downloadHandler.text);
            if (loginResult.code == 0)//登录成功
            {
                // The token is kept for the bearer header of download, upload and like requests.
                Data loginData = loginResult.data;
                _tokenCache = loginData.token;
                Debug.Log("登录成功！");
                return true;
            }
            else if(loginResult.code == 9000)//维护提示
            {
                MiniUI.UIManager.Instance.ShowInfoBox(loginResult.msg, OnClose);
                Debug.Log(loginResult.msg);
                return false;
            }
            else if (loginResult.code == 4007)
            {
                // The numeric code is put into the translated template's placeholder.
                string resultStr = string.Format(LanguageService.GetTranslation("UI/CommentWall/Warning/Net_02"), loginResult.code);
                MiniUI.UIManager.Instance.ShowInfoBox(resultStr, OnClose);
                Debug.Log(loginResult.msg);
                return false;
            }
            else
            {
                Debug.Log(loginResult.msg);
                string resultStr = string.Format(LanguageService.GetTranslation("UI/CommentWall/Error/Login"), loginResult.code);
                MiniUI.UIManager.Instance.ShowInfoBox(resultStr, OnClose);
                return false;
            }
           
        }
        catch (Exception e)
        {
            // Any exception, such as one while parsing the response, is handled like a network
            // failure.
            Debug.Log(e);
            string warningStr = LanguageService.GetTranslation("UI/CommentWall/Warning/Net_01");
            MiniUI.UIManager.Instance.ShowInfoBox(warningStr, OnClose);
            return false;
        }
    }

    /// <summary>
    /// 获取弹幕
    /// </summary>
    /// <returns></returns>
    private async UniTask<CommentResultData> DownloadComment()
    {
       
        // Returns the parsed data on code 0 and null otherwise; Init treats null as a load
        // failure. It fills the key and URL itself because the cached-token path of UserLogin
        // leaves the URL unset.
        try
        {
            // 在此确定所有登录时就需要用到的变量的值
            if (string.IsNullOrEmpty(_originalKey))
            {
                _originalKey = SharedSecretConfig.RestoreOriginalKey(secretData.CommentWallSharedSecret.sharedSecret);
            }

            // For example, when the token came from AntiCracking, this is the first place
            // _requestURL gets a value.
            if (string.IsNullOrEmpty(_requestURL))
            {
                switch (userType)
                {
                    case UserType.steam:
                    case UserType.stove:
                        _requestURL = onLineFormalURL;
                        break;
                    case UserType.dev:
                        _requestURL = localTestURL;
                        break;
                }
            }
            // A GET with an empty JSON object as body, signed the same way as the POST requests.
            var sendJson = "{}";
            SignatureGenerator.SignInfo signInfo = SignatureGenerator.Generatesignature(secretData.CommentWallSharedSecret.appId, sendJson, _originalKey);
            string downloadURL = _requestURL + "/api/note/approved";
            using UnityWebRequest request = UnityWebRequest.Get(downloadURL);
            SetRequestHeader(request, signInfo);
            request.SetRequestHeader("authorization", "Bearer " + _tokenCache);
            // Attaches the signed "{}" to the GET so the body matches the signature.
            request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(sendJson));

            await request.SendWebRequest();
            
            if (!string.IsNullOrEmpty(request.error))
            {
                Debug.Log(request.error);
                string warningStr = LanguageService.GetTranslation("UI/CommentWall/Warning/Net_01");
                MiniUI.UIManager.Instance.ShowInfoBox(warningStr, OnClose);
                return null;
            }

            CommentResult loginResult = JsonUtility.FromJson<CommentResult>(request.downloadHandler.text);
            if (loginResult.code == 0)//下载成功
            {
                Debug.Log($"加载弹幕成功！加载了{loginResult.data.approvedNotes.Length}条弹幕。");
                return loginResult.data;
            }
            else if(loginResult.code == 9000)//维护提示
            {
                MiniUI.UIManager.Instance.ShowInfoBox(loginResult.msg, OnClose);
                return null;
            }
            else if (loginResult.code == 4005)//登录异常(“Token有误”)
            {
                // Clearing the token makes the next Init log in again instead of reusing it.
                _tokenCache = null;
                Debug.Log("发送弹幕失败，原因：" + loginResult.msg + ",登陆过期了");
                string resultStr = string.Format(LanguageService.GetTranslation("UI/CommentWall/Error/LoadComment"), loginResult.code);
                MiniUI.UIManager.Instance.ShowInfoBox(resultStr, OnClose);
                return null;
            }
            else if (loginResult.code == 4007)
            {
                string resultStr = string.Format(LanguageService.GetTranslation("UI/CommentWall/Warning/Net_02"), loginResult.code);
                MiniUI.UIManager.Instance.ShowInfoBox(resultStr, OnClose);
                Debug.Log(loginResult.msg);
                return null;
            }
            else
            {
                Debug.Log("加载弹幕失败！错误为：" + loginResult.msg);
                string warningStr = string.Format(LanguageService.GetTranslation("UI/CommentWall/Error/LoadComment"), loginResult.code);
                // Unlike the other failures, this box has no close callback, so the page stays
                // open.
                MiniUI.UIManager.Instance.ShowInfoBox(warningStr);
                return null;
            }
        }
        catch (Exception e)
        {
            Debug.Log(e);
            string warningStr = LanguageService.GetTranslation("UI/CommentWall/Warning/Net_01");
            MiniUI.UIManager.Instance.ShowInfoBox(warningStr, OnClose);
            return null;
        }
    }

    /// <summary>
    /// Plays the player's own comment first, then every approved note in list order that passes the
    /// language filter, then waits and starts a new pass. language All with exclude false plays
    /// everything; exclude false with a named language plays only notes in that language; exclude
    /// true plays everything else. The own comment is always filtered by the saved
    /// localCommentLanguage, even when the server's copy is the one shown. _approvedComments must
    /// be non-null, which holds because only a successful download leads here.
    /// </summary>
    private IEnumerator SubmitComment(GameLanguage language = GameLanguage.All, bool exclude = false)
    {
        if (_myComment != null && !string.IsNullOrEmpty(_myComment.content))
        {
            //判断本地是否重写的弹幕，并且比透明人中的新
            string cacheCommentTime = _myComment.createTime;
            // When both the server and the save have a comment, the newer one wins: a newer local
            // post shows the saved text, otherwise the server note is shown.
            if (!string.IsNullOrEmpty(PublicSave.Instance.localComment))
            {
                // ParseExact throws if createTime does not match this exact pattern, for example a
                // value without milliseconds; the result is in UTC, like the DateTime.UtcNow saved
                // on upload.
                DateTime cacheTime = DateTime.ParseExact(cacheCommentTime, "yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
                Debug.Log($"localCommentTime:{PublicSave.Instance.lastCommentTime}     ServiceCommentTime:{cacheTime}");
                if (PublicSave.Instance.lastCommentTime > cacheTime)
                {
                    //相同的连续发言，获取之前的点赞数
                    var tempLikeCount = _myComment.content == PublicSave.Instance.localComment ? _myComment.likes : 0;
                    //在此检查是否需要播放
                    if (exclude)
                    {
                        if (PublicSave.Instance.localCommentLanguage != language.ToString())
                        {
                            GenerateComment(new BulletComment(PublicSave.Instance.localComment, tempLikeCount, false), true);
                            // Every spawn is followed by a wait of duration times a random factor
                            // from 1 to 2.
                            yield return new WaitForSeconds(duration * GetRandomFloat(1, 2));
                        }
                    }
                    else
                    {
                        //在此做 检查弹幕对应的语言是否为当前语言，如果语言是All，或者当前语言，则播放
                        if (language == GameLanguage.All || PublicSave.Instance.localCommentLanguage == language.ToString())
                        {
                            GenerateComment(new BulletComment(PublicSave.Instance.localComment, tempLikeCount, false), true);
                            yield return new WaitForSeconds(duration * GetRandomFloat(1, 2));    
                        }
                    }
                }
                else
                {
                    //在此检查是否需要播放
                    if (exclude)
                    {
                        if (PublicSave.Instance.localCommentLanguage != language.ToString())
                        {
                            // The server note is shown as is, with its own id and like count.
                            GenerateComment(_myComment, true);
                            yield return new WaitForSeconds(duration * GetRandomFloat(1, 2));
                        }
                    }
                    else
                    {
                        //在此做 检查弹幕对应的语言是否为当前语言，如果语言是All，或者当前语言，则播放
                        if (language == GameLanguage.All || PublicSave.Instance.localCommentLanguage == language.ToString())
                        {
                            GenerateComment(_myComment, true);
                            yield return new WaitForSeconds(duration * GetRandomFloat(1, 2));    
                        }
                    }
                }
            }
            else
            {
                //在此检查是否需要播放
                if (exclude)
                {
                    if (PublicSave.Instance.localCommentLanguage != language.ToString())
                    {
                        // With no saved local text, the server note is the only version of the
                        // player's comment.
                        GenerateComment(_myComment, true);
                        yield return new WaitForSeconds(duration * GetRandomFloat(1, 2));
                    }
                }
                else
                {
                     //在此做 检查弹幕对应的语言是否为当前语言，如果语言是All，或者当前语言，则播放   
                    if (language == GameLanguage.All || PublicSave.Instance.localCommentLanguage == language.ToString())
                    {
                        GenerateComment(_myComment, true);
                        yield return new WaitForSeconds(duration * GetRandomFloat(1, 2));    
                    } 
                }
            } 
        }
        else
        {
            //判断是否有本地弹幕
            if (!string.IsNullOrEmpty(PublicSave.Instance.localComment))
            {
                //相同的连续发言，获取之前的点赞数
                var tempLikeCount = _myComment != null && _myComment.content == PublicSave.Instance.localComment ? _myComment.likes : 0;
                //在此检查是否需要播放
                if (exclude)
                {
                    if (PublicSave.Instance.localCommentLanguage != language.ToString())
                    {
                        // In this branch the like count is always 0, because either _myComment is
                        // null or its empty content cannot equal the non-empty saved text.
                        GenerateComment(new BulletComment(PublicSave.Instance.localComment, tempLikeCount, false), true);
                        yield return new WaitForSeconds(duration * GetRandomFloat(1, 2));
                    }
                }
                else
                {
                    //在此做 检查弹幕对应的语言是否为当前语言，如果语言是All，或者当前语言，则播放
                    if (language == GameLanguage.All || PublicSave.Instance.localCommentLanguage == language.ToString())
                    {
                        GenerateComment(new BulletComment(PublicSave.Instance.localComment, tempLikeCount, false), true);
                        yield return new WaitForSeconds(duration * GetRandomFloat(1, 2));    
                    }
                }
            }
        }

        // 该方法是将服务器弹幕按列表顺序撒落
        for (int i = 0; i < _approvedComments.Length; i++)
        {
            // Skips the server copy of the player's own note, which was already shown above.
            if (_myComment != null && _myComment._id == _approvedComments[i]._id)
                continue;
            //在此检查是否需要播放
            if (exclude)
            {
                // In exclude mode, notes in the given language are left out.
                if (_approvedComments[i].lang == language.ToString())
                    continue;
            }
            else
            {
                //在此做 检查弹幕对应的语言是否为当前语言，如果语言是All，或者当前语言，则播放
                if(!(language == GameLanguage.All || _approvedComments[i].lang == language.ToString()))
                    continue;
            }
            // Server notes are spawned as others' comments, with selfComment left false.
            GenerateComment(_approvedComments[i]);
            yield return new WaitForSeconds(duration * GetRandomFloat(1, 2));
        }
        // After a full pass, the coroutine waits commentRainIntervalTime seconds.
        yield return new WaitForSeconds(commentRainIntervalTime);
        // Starts a fresh coroutine with the same filter instead of looping, so StopAllCoroutines
        // in OnClose or OnLanguageChanged ends the chain.
        StartCoroutine(SubmitComment(language, exclude));
    }

    #endregion

    #region Function

    /// <summary>
    /// Picks a lane that was not used recently, places a pooled object there, and gives it the
    /// callbacks for returning to the pool, liking and marking the local cache.
    /// </summary>
    private void GenerateComment(BulletComment commentData, bool selfComment = false)
    {
        // The parent's x scale is used as a single scale factor for both the width and the
        // CommentItem.
        float bgScale = transform.parent.transform.localScale.x;
        var bgRect = background.rect;
        var tempUsedLinesLength = usedLinesLength;
        _bgWidth = bgRect.width * bgScale;
        // Height is measured in world units between the anchors, not from the rect.
        _bgHeight = topAnchor.position.y - bottomAnchor.position.y;
        var comment = commentObjectPooler.GetPooledObject("Comment");
        comment.transform.SetParent(background.transform);

        // Range on integers excludes the maximum, so adjust is -5 to 14 and the lane pitch is 45
        // to 64.
        int adjust = GetRandomInt(-5, 15);
        // The lane count fits in the top 75% of the height: with a height of 800 and adjust 0,
        // (int)600 / 50 gives 12 lanes.
        int temp = (int)(_bgHeight * 0.75f) / (50 + adjust);

        // Keeps the remembered count below the lane count, so at least one lane stays free for the
        // loop below. With usedLinesLength 20 and 12 lanes, it becomes 11.
        while (tempUsedLinesLength >= temp)
        {
            tempUsedLinesLength = temp - 1;
        }
        // Drops the oldest lanes until there is room for the new entry within the limit.
        while (usedLines.Count >= tempUsedLinesLength)
        {
            usedLines.Dequeue();
        }

        int randomLinePosition = 0;
        do
        {
            // Repeats until it draws a lane outside the recent set; with 12 lanes and 11
            // remembered, exactly one lane qualifies.
            randomLinePosition = GetRandomInt(0, temp);
        }while (usedLines.Contains(randomLinePosition));

        usedLines.Enqueue(randomLinePosition);

        // Lane 0 sits at the top anchor; lane 3 with a pitch of 50 sits 150 units lower, and the
        // last lane stays inside the 75% band.
        float randomPosY = topAnchor.position.y - randomLinePosition * (50 + adjust);
        // The closure returns this particular pooled object. CommandComment and
        // MarkCommentsCacheCommanded are passed along so the item can send a like and update the
        // local cache.
        comment.GetComponent<CommentItem>().Init(randomPosY, rightAnchor.position.x,leftAnchor.position.x, bgScale, speed, hoveredCommentRoot, commentData, () => 
        { 
            commentObjectPooler.ReturnToPool(comment, "Comment"); 
        }, CommandComment, MarkCommentsCacheCommanded, selfComment);
    }

    private int GetRandomInt(int min, int max)
    {
        // The int overload of Unity's Random.Range excludes max.
        return UnityEngine.Random.Range(min, max);
    }

    private float GetRandomFloat(float min, float max)
    {
        // The float overload includes both ends.
        return UnityEngine.Random.Range(min, max);
    }

    // 发送弹幕（上传）
    public void SendComment(InputAction.CallbackContext context)
    {
        // CheckInputCoolDown disables the field during the cooldown, which also blocks sending
        // from the submit action.
        if (!inputField.enabled)
            return;
        string content = inputField.text;
        if (string.IsNullOrEmpty(content))
            return;
        // The overwrite notice is shown only when both the server and the save already hold a
        // comment from this player.
        var overrideStr = _myComment == null || string.IsNullOrEmpty(PublicSave.Instance.localComment) ? "" : LanguageService.GetTranslation("UI/CommentWall/Override");
        string descripStr = LanguageService.GetTranslation("UI/CommentWall/ConfirmSend");
        string titleStr = LanguageService.GetTranslation("UI/CommentWall/Title");
        // Uploads only after the player confirms. On success it saves the text, the UTC time that
        // starts the cooldown, and the language used by SubmitComment's filter. The input is
        // cleared whether or not the upload succeeds.
        MiniUI.UIManager.Instance.ShowCommonInfoBox(titleStr, descripStr,  overrideStr, async () =>
        {
            var result = await UploadComment(content);
            if (result)
            {
                PublicSave.Instance.localComment = content;
                PublicSave.Instance.lastCommentTime = DateTime.UtcNow;
                PublicSave.Instance.localCommentLanguage = LanguageService.GetCurrentGameLanguage().ToString();
                SaveService.PublicSave();
            }
            inputField.text = "";
        });
    }

    /// <summary>
    /// Parameterless twin of the input-action handler, with the same gating and save steps.
    /// </summary>
    public void SendComment()
    {
        if (!inputField.enabled)
            return;
        string content = inputField.text;
        if (string.IsNullOrEmpty(content))
            return;
        var overrideStr = _myComment == null || string.IsNullOrEmpty(PublicSave.Instance.localComment) ? "" : LanguageService.GetTranslation("UI/CommentWall/Override");
        string descripStr = LanguageService.GetTranslation("UI/CommentWall/ConfirmSend");
        string titleStr = LanguageService.GetTranslation("UI/CommentWall/Title");
        MiniUI.UIManager.Instance.ShowCommonInfoBox(titleStr, descripStr,  overrideStr, async () =>
        {
            var result = await UploadComment(content);
            if (result)
            {
                PublicSave.Instance.localComment = content;
                PublicSave.Instance.lastCommentTime = DateTime.UtcNow;
                PublicSave.Instance.localCommentLanguage = LanguageService.GetCurrentGameLanguage().ToString();
                SaveService.PublicSave();
            }
            inputField.text = "";
        });
    }

    #endregion

    #region Utility

    /// <summary>
    /// Needs _requestURL and _tokenCache from an earlier login and download. On code 0 it spawns
    /// the new comment at once with zero likes; _myComment is not updated, so later passes rely on
    /// the saved lastCommentTime to prefer the local text.
    /// </summary>
    private async UniTask<bool> UploadComment(string content)
    {
        
        try
        {
            string gameCurrentLanguage = LanguageService.GetCurrentGameLanguage().ToString();
            // The body carries the text and the current game language name, which the server
            // stores as the note's lang.
            string sendJson = JsonUtility.ToJson(new CommentData(content, gameCurrentLanguage));
            
            if (string.IsNullOrEmpty(_originalKey))
            {
                _originalKey = SharedSecretConfig.RestoreOriginalKey(secretData.CommentWallSharedSecret.sharedSecret);
            }
            SignatureGenerator.SignInfo signInfo = SignatureGenerator.Generatesignature(secretData.CommentWallSharedSecret.appId, sendJson, _originalKey);
            string uploadURL = _requestURL + "/api/note/upload";
            using UnityWebRequest request = UnityWebRequest.Post(uploadURL, sendJson);
            SetRequestHeader(request, signInfo);
            request.SetRequestHeader("authorization", "Bearer " + _tokenCache);
            request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(sendJson));

            await request.SendWebRequest();
            
            if (!string.IsNullOrEmpty(request.error))
            {
                Debug.Log("发送弹幕失败，原因：" + request.error);
                string warningStr = LanguageService.GetTranslation("UI/CommentWall/Warning/Net_01");
                MiniUI.UIManager.Instance.ShowInfoBox(warningStr);
                return false;
            }
            
            UploadResultData uploadResult = JsonUtility.FromJson<UploadResultData>(request.downloadHandler.text);
            // The true result is what makes SendComment save the comment and start the cooldown.
            if (uploadResult.code == 0)
            {
                Debug.Log("发送弹幕成功！");
                BulletComment result = new BulletComment(content, 0, false);
                GenerateComment(result, true);
                return true;
            }
            else if (uploadResult.code == 4005)
            {
                // An expired token is cleared and the page closes; the next Init logs in again.
                _tokenCache = null;
                Debug.Log("发送弹幕失败，原因：" + uploadResult.msg + ",登陆过期了");
                string resultStr = string.Format(LanguageService.GetTranslation("UI/CommentWall/Error/Comment"), uploadResult.code);
                MiniUI.UIManager.Instance.ShowInfoBox(resultStr, OnClose);
                return false;
            }
            else if (uploadResult.code == 4007)
            {
                string resultStr = string.Format(LanguageService.GetTranslation("UI/CommentWall/Warning/Net_02"), uploadResult.code);
                MiniUI.UIManager.Instance.ShowInfoBox(resultStr, OnClose);
                Debug.Log(uploadResult.msg);
                return false;
            }
            else
            {
                Debug.Log("发送弹幕失败，原因：" + uploadResult.msg);
                string resultStr = string.Format(LanguageService.GetTranslation("UI/CommentWall/Error/Comment"), uploadResult.code);
                MiniUI.UIManager.Instance.ShowInfoBox(resultStr);    
                return false;
            }
        }
        catch (Exception e)
        {
            // Exceptions here only log and return false, with no message box.
            Debug.Log(e);
            return false;
        }
    }

    /// <summary>
    /// Compares now with the saved last comment time; Duration makes the gap absolute, so a saved
    /// time in the future also counts as inside the window.
    /// </summary>
    private void CheckInputCoolDown()
    {
        TimeSpan utcNow = new TimeSpan(DateTime.UtcNow.Ticks);
        TimeSpan cacheCommentDateTime = new TimeSpan(PublicSave.Instance.lastCommentTime.Ticks);
        var tempTimeSpan = utcNow.Subtract(cacheCommentDateTime).Duration();
        // With coolDown 1 and a post made 3600 seconds ago, 82800 seconds remain, shown as
        // 23:00:00.
        if (tempTimeSpan.TotalSeconds <= coolDown * 60 * 60 * 24)
        {
            inputField.enabled = false;
            var tempSecond = coolDown * 60 * 60 * 24 - (int)tempTimeSpan.TotalSeconds;
            // Hours are not wrapped at 24, so a cooldown of 2 days can show values up to 48.
            int hour = tempSecond / 3600;
            int minute = tempSecond % 3600 / 60;
            int second = (tempSecond % 3600) % 60;
            inputField.placeholder.GetComponent<Text>().text = string.Format(LanguageService.GetTranslation("UI/CommentWall/Cooldown"), hour.ToString("D2"), minute.ToString("D2"), second.ToString("D2"));
        }
        else
        {
            inputField.enabled = true;
        }
    }

    /// <summary>
    /// Adds one like and sets likedByMe on every cached note with the same _id, so later passes
    /// show the updated state.
    /// </summary>
    private void MarkCommentsCacheCommanded(BulletComment comment)
    {
        for (int i = 0; i < _approvedComments.Length; i++)
        {
            if (_approvedComments[i]._id == comment._id)
            {
                _approvedComments[i].likes += 1;
                _approvedComments[i].likedByMe = true;
            }  
        }
    }

    /// <summary>
    /// Posts the note id to the like endpoint and returns true only on code 0; network errors and
    /// most codes only log.
    /// </summary>
    private async UniTask<bool> CommandComment(string id)
    {

        try
        {
            CommandData commandData = new CommandData(id);
            string sendJson = JsonUtility.ToJson(commandData);
            if (string.IsNullOrEmpty(_originalKey))
            {
                _originalKey = SharedSecretConfig.RestoreOriginalKey(secretData.CommentWallSharedSecret.sharedSecret);
            }
            SignatureGenerator.SignInfo signInfo = SignatureGenerator.Generatesignature(secretData.CommentWallSharedSecret.appId, sendJson, _originalKey);
            string likeURL = _requestURL + "/api/note/like";
            using UnityWebRequest request = UnityWebRequest.Post(likeURL, sendJson);
            SetRequestHeader(request, signInfo);
            request.SetRequestHeader("authorization", "Bearer " + _tokenCache);
            request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(sendJson));
            
            await request.SendWebRequest();
            
            if (!string.IsNullOrEmpty(request.error))
            {
                Debug.Log("点赞弹幕失败，原因为：" + request.error);
                return false;
            }
            
            UploadResultData uploadResult = JsonUtility.FromJson<UploadResultData>(request.downloadHandler.text);
            if (uploadResult.code == 0)
            {
                Debug.Log("点赞弹幕成功！");
                return true;
            }
            else if (uploadResult.code == 9000)
            {
                MiniUI.UIManager.Instance.ShowInfoBox(uploadResult.msg, OnClose);
                return false;
            }
            else if (uploadResult.code == 4005)
            {
                _tokenCache = null;
                Debug.Log("登陆过期了");
                string resultStr = string.Format(LanguageService.GetTranslation("UI/CommentWall/Error/LoadComment"), uploadResult.code);
                MiniUI.UIManager.Instance.ShowInfoBox(resultStr, OnClose);
                return false;
            }
            else if (uploadResult.code == 4007)
            {
                string resultStr = string.Format(LanguageService.GetTranslation("UI/CommentWall/Warning/Net_02"), uploadResult.code);
                MiniUI.UIManager.Instance.ShowInfoBox(resultStr, OnClose);
                Debug.Log(uploadResult.msg);
                return false;
            }
            else
            {
                // Every code in this branch, listed or not, only logs and returns false.
                switch (uploadResult.code)
                {
                    case 5000:
                    case 5002:
                    default:
                        Debug.Log("点赞弹幕失败，原因为：" + uploadResult.msg);
                        return false;
                }
            }
        }
        catch (Exception e)
        {
            Debug.Log(e);
            return false;
        }
    }

    private void SetApprovedCommentsLikedByMe()
    {
        
    }

    #endregion

    #region 切换语言需要刷新弹幕

    // 切换语言刷新弹幕
    public void OnLanguageChanged(string language)
    {
        // Clears the wall and restarts the pass with the chosen filter; the swap handle is cleared
        // because StopAllCoroutines also ended the swap.
        ReturnAllCommentsToPool();
        StopAllCoroutines();
        swapImageCoroutine = null;
        switch (language)
        {
            //发送全部语言的弹幕
            case "All":
                StartCoroutine(SubmitComment());
                break;
            //只发送指定语言（本地语言）的弹幕
            case "Current":
                StartCoroutine(SubmitComment(LanguageService.GetCurrentGameLanguage()));
                break;
            //发送除指定语言（本地语言）之外的弹幕
            case "Others":
                StartCoroutine(SubmitComment(LanguageService.GetCurrentGameLanguage(), true));
                break;
            // Any other string leaves the wall empty until a known option is chosen.
            default:
                break;
        }
    }

    #endregion

    #region SwapImage
    
    /// <summary>
    /// Counts down in unscaled time, so swaps continue while the time scale is 0; SwapBackGround
    /// resets the timer when it finishes.
    /// </summary>
    private void AutoSwapBackground()
    {
        if (swapImageCoroutine != null) return;
        if (tempIntervalTime >= 0) tempIntervalTime -= Time.unscaledDeltaTime;
        else swapImageCoroutine = StartCoroutine(SwapBackGround());
    }

    /// <summary>
    /// Keeps every background image at 16:9 and at least 1920x1080. Width is checked first, so a
    /// 2560-wide background gives 2560x1440 images even if the height is also over 1080.
    /// </summary>
    private void FixBackgroundWidthAndHeight()
    {
        for (int i = 0; i < backgroundPicture.Length; i++)
        {
            if (background.rect.width > 1920)
            {
                if (backgroundPicture[i].rectTransform.rect.width != background.rect.width)
                {
                    var tempHeight = background.rect.width / 16f * 9f;
                    backgroundPicture[i].rectTransform.sizeDelta = new Vector2(background.rect.width, tempHeight);
                }
                continue;
            }

            // Reached only when the width is at most 1920; a 1200-high background gives about
            // 2133.3x1200.
            if (background.rect.height > 1080)
            {
                if (backgroundPicture[i].rectTransform.rect.height != background.rect.height)
                {
                    var tempWidth = background.rect.height / 9f * 16f;
                    backgroundPicture[i].rectTransform.sizeDelta = new Vector2(tempWidth, background.rect.height);
                }
                continue;
            }
            
            if (backgroundPicture[i].rectTransform.rect.height != 1080 || backgroundPicture[i].rectTransform.rect.width != 1920)
                backgroundPicture[i].rectTransform.sizeDelta = new Vector2(1920, 1080);
        }
    }
    
    IEnumerator SwapBackGround()
    {
        // With three sprites and changeBgTimes 4, index 1 is used.
        var spriteNumber = changeBgTimes % backGroundSprites.Length;
        
        // The new sprite goes on image 0 first, so it shows through while image 1 plays FadeOut
        // during the fixed 2-second wait.
        backgroundPicture[0].sprite = backGroundSprites[spriteNumber];
        backgroundPicture[1].GetComponent<Animator>().Play("FadeOut",0,0);
        yield return new WaitForSeconds(2f);
        // Image 1 then takes the same sprite and plays Show, so both layers match before the next
        // swap.
        backgroundPicture[1].sprite = backGroundSprites[spriteNumber];
        backgroundPicture[1].GetComponent<Animator>().Play("Show",0,0);
        tempIntervalTime = intervalTime;
        changeBgTimes += 1;
        // Clearing the handle lets AutoSwapBackground count down again from the reset interval.
        swapImageCoroutine = null;
    }

    #endregion

    #region 数据模型

    /// <summary>
    /// Login reply: code 0 means success, msg is the server's text, and data holds the token.
    /// </summary>
    public class LoginResultData
    {
        public int code;
        public string msg;
        public Data data;
    }

    [Serializable]
    public class Data
    {
        public string token;
    }

    /// <summary>
    /// Its public field names are the JSON keys of the login body.
    /// </summary>
    public class UserData
    {
        public string userType;
        public string externalId;
        public string externalUserName;
        public string ticket;

        /// <summary>
        /// The argument order differs from the field order: id, type, user name, then ticket.
        /// </summary>
        public void SetUserData(string id, string type ,string userName,string ticket)
        {
            externalId = id;
            userType = type;
            externalUserName = userName;
            this.ticket = ticket;
            Debug.Log("登陆平台：" + userType + ",用户Id:" + externalId + ",UserName:" + externalUserName);
        }
    }

    /// <summary>
    /// Fields are filled from the server's JSON; the constructor builds local copies, which have no
    /// _id or lang.
    /// </summary>
    [Serializable]
    public class BulletComment
    {
        public string _id;
        public string userId;
        public string content;
        public string lang;
        public int likes;
        public string auditStatus;
        public string createTime;
        public bool likedByMe;

        public BulletComment(string content,int likes,bool likedByMe)
        {
            this.content = content;
            this.likes = likes;
            this.likedByMe = likedByMe;
        }
    }

    /// <summary>
    /// Download reply; code 0 means data holds the notes.
    /// </summary>
    [Serializable]
    public class CommentResult
    {
        public int code;
        public string msg;
        public CommentResultData data;
    }

    /// <summary>
    /// approvedNotes is the list played in SubmitComment, and myNote is the player's own note,
    /// whose createTime is compared with the saved time.
    /// </summary>
    [Serializable]
    public class CommentResultData
    {
        public BulletComment[] approvedNotes;
        public BulletComment myNote;
    }

    /// <summary>
    /// Upload body: the comment text and the language name.
    /// </summary>
    [Serializable]
    public class CommentData
    {
        public string content;
        public string lang;

        public CommentData(string content, string lang)
        {
            this.content = content;
            this.lang = lang;
        }
    }

    /// <summary>
    /// Shared reply shape for both upload and like requests.
    /// </summary>
    public class UploadResultData
    {
        public int code;
        public string msg;
    }

    /// <summary>
    /// Value names are sent as text through ToString in the login body.
    /// </summary>
    public enum UserType
    {
        steam,
        stove,
        dev
    }

    /// <summary>
    /// Like request body; its field name is the JSON key for the note id.
    /// </summary>
    private class CommandData
    {
        public string noteId;

        public CommandData(string id)
        {
            noteId = id;
        }
    }

    #endregion
}
