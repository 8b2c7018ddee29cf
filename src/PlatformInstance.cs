using Steamworks;

/// <summary>
/// The platform layer over Steam: set up by SteamMain once SteamManager is initialised.
/// </summary>
public class PlatformInstance
{
    public static PlatformInstance Instance { get; } = new PlatformInstance();

    public PlatformUserService UserService { get; private set; }

    public void Init()
    {
        UserService = new PlatformUserService();
    }
}

/// <summary>
/// The signed-in platform user.
/// </summary>
public class PlatformUserService
{
    public PlatformUserInfo GetUserInfo()
    {
        return new PlatformUserInfo(SteamUser.GetSteamID().ToString(), SteamFriends.GetPersonaName());
    }
}

public class PlatformUserInfo
{
    private readonly string _userId;
    private readonly string _nickname;

    public PlatformUserInfo(string userId, string nickname)
    {
        _userId = userId;
        _nickname = nickname;
    }

    public string GetUserId()
    {
        return _userId;
    }

    public string GetNickname()
    {
        return _nickname;
    }
}
