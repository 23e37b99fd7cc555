// Stand-in for Steamworks.NET's Steam ID (Steamworks.CSteamID), written for this project's build and tests.
namespace Steamworks;

public struct CSteamID
{
    public ulong m_SteamID;

    public CSteamID(ulong id) => m_SteamID = id;
}
