// Stand-in for the game's networked server object (Server) and its chat RPC, written for this project's build and tests.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using FishNet.Connection;
using FishNet.Object;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Server : NetworkBehaviour
{
    public static Server Instance;
    public List<string> SentToHost = new List<string>();
    public List<GameObject> Spawned = new List<GameObject>();

    private void Awake() => Instance = this;

    public void SendChatMessage(string message, NetworkConnection conn)
    {
        if (IsServerInitialized) RpcLogic___SendChatMessage_2615427123(message, conn ?? Player.LocalPlayer.Owner);
        else SentToHost.Add(message);
    }

    // FishNet moves an RPC's body into a generated method of this shape; it broadcasts the line.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RpcLogic___SendChatMessage_2615427123(string message, NetworkConnection conn)
    {
        Player sender = PlayerManager.Players.FirstOrDefault(p => p.Owner == conn);
        ChatManager.ChatMessage((sender != null ? sender.SteamName : "?") + ": " + message);
    }

    public void Spawn(GameObject go) => Spawned.Add(go);

    public void LoadScene(int buildIndex)
    {
        SceneManager.LoadScene(buildIndex);
        ChatManager.ChatMessage("Loading " + SceneManager.GetActiveScene().name + "...");
    }
}
