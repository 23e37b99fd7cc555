/*
 * Drives chat through the GameTest helpers: Say types a line and sends it, and the assertions then
 * read ChatHistory, ChatManager.Lines and player state. ChatTests runs as the host. It checks that
 * the command history skips plain chat and keeps a repeated command once, and that a friend's
 * command runs as that friend and is echoed with the tag. It also checks that editing the config
 * and calling Start(keepConfig: true) turns client commands off. ClientTests builds a client world
 * and checks which commands are forwarded to the host, which are answered locally, and when a
 * forwarded command times out.
 */
using System.IO;
using DevToolsUnlocked;
using UnityEngine.InputSystem;
using Xunit;

namespace Tests;

public class ChatTests : GameTest
{
    [Fact]
    public void UpAndDownInTheOpenChatBoxRecallCommands()
    {
        Say("/help");
        Say("hello");
        Say("/islands");
        Say("/help");
        // Plain chat never enters the history, and the repeated /help is stored once, at the
        // newest end, so the first Up recalls /help and the second recalls /islands.
        Assert.DoesNotContain("hello", ChatHistory.All);
        Assert.Single(ChatHistory.All, l => l == "/help");

        ChatManager.Instance.ToggleChat(true);
        Press(Key.UpArrow);
        Assert.Equal("/help", ChatManager.Instance.InputField.text);
        Press(Key.UpArrow);
        Assert.Equal("/islands", ChatManager.Instance.InputField.text);
        // From the second-newest entry, one Down returns to /help and the next steps past the
        // newest entry to an empty field.
        Press(Key.DownArrow);
        Press(Key.DownArrow);
        Assert.Equal("", ChatManager.Instance.InputField.text);
    }

    [Fact]
    public void APlayersAllowedCommandRunsAsThatPlayerAndIsAnnounced()
    {
        World.Friend.Health = 10;
        World.Server.SendChatMessage("/heal", World.Friend.Owner);
        Assert.Equal(100, World.Friend.Health);
        // The friend's line is echoed with the tag and the friend's name before the command's own
        // reply.
        Assert.Equal(["[DevTools] Friend: /heal", "[DevTools] Healed Friend."], ChatManager.Lines);

        World.Server.SendChatMessage("/allskins confirm", World.Friend.Owner);
        Assert.Equal("[DevTools] Friend: /allskins only works for the host.", Last);
    }

    [Fact]
    public void TheHostsOwnLinesAndPlainChatStayChat()
    {
        // A null sender is the host; its command lines sent this way stay ordinary chat, so God
        // mode stays off.
        World.Server.SendChatMessage("/god", null);
        World.Server.SendChatMessage("hi", World.Friend.Owner);
        Assert.Equal(["Host: /god", "Friend: hi"], ChatManager.Lines);
        Assert.False(World.Local.GodMode);
    }

    [Fact]
    public void PlayersCommandsAreRefusedWhenClientCommandsAreOff()
    {
        string config = Path.Combine(BepInEx.Paths.ConfigPath, Plugin.PluginGuid + ".cfg");
        // Rewrites the saved setting on disk, then restarts with keepConfig so the plugin loads
        // ClientCommands = false.
        File.WriteAllText(config, File.ReadAllText(config).Replace("ClientCommands = true", "ClientCommands = false"));
        World = Start(keepConfig: true);
        World.Server.SendChatMessage("/god", World.Friend.Owner);
        Assert.Equal("[DevTools] Friend asked for /god, but the host turned client commands off.", Last);
        Assert.False(World.Friend.GodMode);
    }
}

public class ClientTests : GameTest
{
    public ClientTests() : base(client: true) { }

    [Fact]
    public void AHostOnlyCommandGoesToTheHostAndTimesOut()
    {
        Say("/god Friend");
        Assert.Equal(["/god Friend"], World.Server.SentToHost);
        // Wait runs frames of 0.5 s each. Nothing is shown after 4.5 s, and the timeout line
        // appears after one more second.
        Wait(4.5f);
        Assert.Empty(ChatManager.Lines);
        Wait(1);
        Assert.Equal("No answer from the host for /god Friend: the host needs DevToolsUnlocked with ClientCommands on.", Last);
    }

    [Fact]
    public void ATaggedLineEndsTheWait()
    {
        Say("/heal");
        // A tagged line counts as the host's reply, so after 6 s that line is still the only one
        // and no timeout was added.
        ChatManager.ChatMessage("[DevTools] Guest: /heal");
        Wait(6);
        Assert.Single(ChatManager.Lines);
    }

    [Fact]
    public void CommandsThatStayWithTheHostOrNeedAWorldAreAnswered()
    {
        Say("/allskins confirm");
        Assert.Equal("Only the host can use /allskins.", Last);
        // Both replies are local: neither command is added to SentToHost.
        World.Server.IsClientInitialized = false;
        Say("/spawn shark");
        Assert.Equal("Join a world first.", Last);
        Assert.Empty(World.Server.SentToHost);
    }
}
