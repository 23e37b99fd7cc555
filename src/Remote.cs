using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FishNet.Object;
using HarmonyLib;
using UnityEngine;

namespace DevToolsUnlocked
{
    /// <summary>
    /// Running commands on other people's games. The game's own chat becomes the transport:
    /// <c>Server</c> has a chat RPC that takes a string and an optional connection. So a command
    /// is an ordinary chat message to the host; the host's patch reads it, checks that it is one
    /// of the allowed commands, runs it on behalf of the player, and writes the answer back
    /// through chat.
    /// </summary>
    public static class Remote
    {
        /// <summary>The marker put in front of the lines the host writes back to the chat.</summary>
        public const string Tag = "[DevTools]";

        /// <summary>Who wrote the message being executed right now, while it runs on a host.</summary>
        public static Player Requester { get; private set; }

        /// <summary>
        /// Only one request is awaited at a time. A new send replaces the line and restarts the 5
        /// second wait.
        /// </summary>
        private static string _waiting;
        private static float _waitUntil;

        /// <summary>Sends a command to the host. Returns false if it should run on this computer.</summary>
        public static bool TrySend(string name, string line)
        {
            // Commands outside Allowed return false and run on this computer.
            if (!Allowed.Contains(name)) return false;
            if (Server.Instance == null || !Server.Instance.IsClientInitialized)
            {
                Commands.Reply("Join a world first.");
                // Returns true even though nothing was sent, so the caller doesn't run the command
                // locally.
                return true;
            }

            Server.Instance.SendChatMessage(line, null);
            _waiting = line;
            // Unscaled time, so a paused or slowed game doesn't stretch the wait.
            _waitUntil = Time.unscaledTime + 5f;
            return true;
        }

        public static void Update()
        {
            if (_waiting != null && Time.unscaledTime > _waitUntil)
            {
                Commands.Reply("No answer from the host for " + _waiting + ": the host needs " + Plugin.PluginName + " with " + Plugin.ClientCommands.Definition.Key + " on.");
                _waiting = null;
            }
        }

        /// <summary>The host has answered at least once: stop waiting for it.</summary>
        public static void OnChatLine(string message)
        {
            // Any tagged line ends the wait, even an answer meant for another player.
            if (_waiting != null && message != null && message.Contains(Tag)) _waiting = null;
        }

        /// <summary>
        /// Runs when a chat message reaches the host. Returns true if it was a command and must
        /// not be shown as a chat line (that would let anyone type into people's chats).
        /// </summary>
        public static bool HandleOnHost(string message, FishNet.Connection.NetworkConnection conn)
        {
            // Non-commands, anything reaching a non-host, and the host's own messages go on as
            // ordinary chat.
            if (string.IsNullOrEmpty(message) || !message.StartsWith("/") || !Commands.IsHost
                || conn == null || conn.IsLocalClient)
                return false;

            Player requester = PlayerManager.Players.FirstOrDefault(p => p != null && p.Owner == conn);
            // A sender with no player object is dropped without being shown or run.
            if (requester == null) return true;
            string name = string.IsNullOrEmpty(requester.SteamName) ? "A player" : requester.SteamName;

            if (!Plugin.ClientCommands.Value)
            {
                Announce(name + " asked for " + message + ", but the host turned client commands off.");
                return true;
            }

            // "/spawn  shark 3" gives ["spawn", "shark", "3"]. A bare "/" gives no parts and
            // command "", which is refused.
            string[] parts = message.Substring(1).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string command = parts.Length > 0 ? parts[0].ToLowerInvariant() : "";
            if (!Allowed.Contains(command))
            {
                Announce(name + ": /" + command + " only works for the host.");
                return true;
            }

            // Announced before running, so everyone sees who asked even if the command fails.
            Announce(name + ": " + message);
            // Requester is set only while Execute runs; the finally block clears it even when
            // Execute throws.
            Requester = requester;
            try { Commands.Execute(message); }
            finally { Requester = null; }
            return true;
        }

        /// <summary>Writes in the game chat: on the online chat when this game is the server, else locally.</summary>
        public static void Announce(string text)
        {
            // Rich text tags are removed, so "<b>hi</b>" is shown as "hi" and a player's text
            // can't restyle the chat.
            text = Tag + " " + System.Text.RegularExpressions.Regex.Replace(text, "<.*?>", "");
            OnlineChatManager chat = OnlineChatManager.Instance;
            if (chat != null && chat.IsServerInitialized)
                chat.SendChatMessage(SteamManager.CurrentLobbyID.m_SteamID, text);
            else
                ChatManager.ChatMessage(text);
        }

        /// <summary>
        /// Commands a player can send to the host: the ones that only change this game. Progress
        /// stays with the host, whose save it is.
        /// </summary>
        public static readonly HashSet<string> Allowed = new HashSet<string>
        {
            "spawn", "spawndead", "spawndrip", "spawndripdead",
            "godmode", "oneshot", "killboss",
            "addmoney", "removemoney",
            "nextisland", "previsland", "island",
            "slots", "roll",
            "heal", "hurt", "money", "god", "kill", "bring", "goto",
        };
    }

    /// <summary>
    /// The server's chat RPC: FishNet moves the body of <c>SendChatMessage(string, NetworkConnection)</c>
    /// into a generated method whose name starts with <c>RpcLogic___SendChatMessage</c>.
    /// </summary>
    [HarmonyPatch]
    internal static class ServerChatRpcPatch
    {
        /// <summary>
        /// Matched by name prefix and the exact (string, NetworkConnection) parameters; the first
        /// match is patched.
        /// </summary>
        private static MethodBase TargetMethod()
        {
            return AccessTools.GetDeclaredMethods(typeof(Server))
                .FirstOrDefault(m => m.Name.StartsWith("RpcLogic___SendChatMessage")
                    && m.GetParameters().Length == 2
                    && m.GetParameters()[0].ParameterType == typeof(string)
                    && m.GetParameters()[1].ParameterType == typeof(FishNet.Connection.NetworkConnection));
        }

        /// <summary>
        /// Returning false makes Harmony skip this patch, so PatchAll still succeeds when the RPC
        /// isn't found.
        /// </summary>
        private static bool Prepare()
        {
            bool found = TargetMethod() != null;
            if (!found) Plugin.Log.LogWarning("Server chat RPC not found: clients can't send commands to this host.");
            return found;
        }

        private static bool Prefix(string __0, FishNet.Connection.NetworkConnection __1)
        {
            // False skips the original, so a handled command never becomes a chat line. A message
            // whose handling throws is dropped too.
            try { return !Remote.HandleOnHost(__0, __1); }
            catch (Exception e) { Plugin.Log.LogError("Client command " + __0 + " failed: " + e); return false; }
        }
    }
}
