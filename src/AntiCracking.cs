/*
 * Runs a signed login against a remote service from a scene-wide singleton. It builds a user
 * record for the current platform, serializes it to JSON, signs that JSON with an app id and a key
 * restored from serialized config, and posts it with the signature carried in headers. UserLogin
 * drives the flow and calls SetRequestHeader. The restored key and the UserData object are cached
 * on the instance and reused by later calls, and a successful login leaves its token in Token.
 */
using System;
using System.Text;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using Undying;

public class AntiCracking : MonoBehaviour
{
    // Instance用来保存当前实例。
    public static AntiCracking Instance;

    /// <summary>
    /// Token from the last login response with code 0. It is set to empty for any other parsed code
    /// and left as it was on network errors or exceptions.
    /// </summary>
    private string _token;

    public string Token => _token;

    [SerializeField] private SharedSecretConfig secretData;

    private UserData _userData;

    private UserType userType;

    private string _requestURL;

    private string _originalKey;

    // Start is called before the first frame update
    private void Start()
    {
      
    }

    private void Awake()
    {
        // 确保实例是唯一的，如果当前实例已经存在，则销毁新的实例。
        if (Instance != null)
        {
            // The duplicate's whole GameObject is destroyed, not just this component, so the first
            // instance keeps the static reference.
            Destroy(this.gameObject);
            return;
        }

        // 在第一次创建全局管理器时设置静态实例引用。
        Instance = this;
    }

    // Update is called once per frame
    private void Update()
    {
    }

    public class UserData
    {
        /// <summary>
        /// JsonUtility serializes these public fields, so their names are the JSON keys sent in the
        /// login body.
        /// </summary>
        public string userType; //stove/steam
        public string externalId; //用户id
        public string externalUserName; //用户名
        public string ticket; //用户票据

        public void SetUserData(string id, string type, string userName, string ticket)
        {
            externalId = id;
            userType = type;
            externalUserName = userName;
            this.ticket = ticket;
            Debug.Log("登陆平台：" + userType + ",用户Id:" + externalId + ",UserName:" + externalUserName);
        }
    }

    private enum UserType
    {
        steam,
        stove,
        dev,
    }

    /// <summary>
    /// 外发反破解用户登陆流程
    /// </summary>
    public async UniTask<bool> UserLogin()
    {
        try
        {
            if (_userData == null)
                _userData = new UserData();

            // Without an assignment, the enum field holds its first member, steam.
            switch (userType)
            {
                case UserType.dev:
                    _userData.SetUserData(SystemInfo.deviceUniqueIdentifier, userType.ToString(), "", "");
                    _requestURL = "https://apitest.example";
                    break;
                case UserType.steam:
                case UserType.stove:
                    var loginUserData = PlatformService.GetLoginUserData();
                    _userData.SetUserData(loginUserData.userName, userType.ToString(), loginUserData.uid, loginUserData.ticket);
                    _requestURL = "https://event.example";
                    break;
            }

            var jsonData = JsonUtility.ToJson(_userData);
            Debug.Log("反破解登录请求信息：" + _userData.userType + "," + _userData.externalId);

            // The key is restored once and kept for later logins.
            if (string.IsNullOrEmpty(_originalKey))
            {
                  _originalKey  = SharedSecretConfig.RestoreOriginalKey(secretData.CommentWallSharedSecret.sharedSecret);
            }
            
             // The signature covers jsonData exactly, and that same string is sent as the body
             // below, so the two must not diverge.
             var signInfo = SignatureGenerator.Generatesignature(secretData.CommentWallSharedSecret.appId, jsonData, _originalKey);
            var url = _requestURL + "/api/user/login";
            using (var request = UnityWebRequest.Post(url, jsonData))
            {
                // Replaces the handler that Post created with the raw UTF-8 bytes of the JSON,
                // which matches the application/json header set next.
                request.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(jsonData));
                SetRequestHeader(request, signInfo);
                await request.SendWebRequest();
                if (!string.IsNullOrEmpty(request.error))
                {
                    Debug.Log(request.error);
                    return false;
                }

                var loginResult = JsonUtility.FromJson<CommentWallPage.LoginResultData>(request.downloadHandler.text);
                // Code 4006 is the only path that returns true. Code 0 stores the token but still
                // returns false.
                if (loginResult.code == 4006)
                {
                    return true;
                }

                if (loginResult.code == 0)
                {
                    _token = loginResult.data.token;
                }
                else
                {
                    _token = "";
                }
            }

            return false;
        }
        catch (Exception e)
        {
            Debug.Log(e);
            return false;
        }
    }

    private void SetRequestHeader(UnityWebRequest request, SignatureGenerator.SignInfo signInfo)
    {
        request.SetRequestHeader("Content-Type", "application/json");
        request.SetRequestHeader("Va-App-Id", secretData.CommentWallSharedSecret.appId);
        request.SetRequestHeader("Va-Nonce", signInfo.nonce);
        request.SetRequestHeader("Va-Signature", signInfo.signature);
        request.SetRequestHeader("Va-Timestamp", signInfo.timestamp);
        request.SetRequestHeader("va-lang", LanguageService.GetCurrentGameLanguage().ToString());
    }
}
