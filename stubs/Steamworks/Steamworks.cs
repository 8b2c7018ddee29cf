// Stand-in for Steamworks.NET (namespace Steamworks) and its global SteamManager: a local platform with one fixed user and no store.
using System;
using UnityEngine;

namespace Steamworks
{
    public struct CSteamID : IEquatable<CSteamID>
    {
        public ulong m_SteamID;

        public CSteamID(ulong id) { m_SteamID = id; }

        public bool Equals(CSteamID other) => m_SteamID == other.m_SteamID;
        public override bool Equals(object obj) => obj is CSteamID other && Equals(other);
        public override int GetHashCode() => m_SteamID.GetHashCode();
        public override string ToString() => m_SteamID.ToString();
        public static bool operator ==(CSteamID a, CSteamID b) => a.Equals(b);
        public static bool operator !=(CSteamID a, CSteamID b) => !a.Equals(b);
    }

    /// <summary>The client's state: calls made before it is initialised throw, as the real wrapper does.</summary>
    internal static class SteamClient
    {
        internal static bool Initialized;

        /// <summary>The one local user of this stand-in.</summary>
        internal static readonly CSteamID LocalUser = new CSteamID(76561197960265729UL);
        internal const string LocalName = "LocalPlayer";

        internal static void Require()
        {
            if (!Initialized) throw new InvalidOperationException("Steamworks is not initialized.");
        }
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID()
        {
            SteamClient.Require();
            return SteamClient.LocalUser;
        }
    }

    public static class SteamFriends
    {
        public static string GetPersonaName()
        {
            SteamClient.Require();
            return SteamClient.LocalName;
        }
    }
}

/// <summary>
/// Starts the Steam client in its Awake and keeps one instance across scenes. Reading
/// <see cref="Initialized"/> when no instance exists creates one, as the real manager does.
/// </summary>
[DisallowMultipleComponent]
public class SteamManager : MonoBehaviour
{
    private static SteamManager instance;

    public static bool Initialized
    {
        get
        {
            if (instance == null) new GameObject("SteamManager").AddComponent<SteamManager>();
            return Steamworks.SteamClient.Initialized;
        }
    }

    private void Awake()
    {
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
        Steamworks.SteamClient.Initialized = true;
    }

    private void OnDestroy()
    {
        if (instance != this) return;
        instance = null;
        Steamworks.SteamClient.Initialized = false;
    }
}
