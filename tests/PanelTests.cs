/*
 * Tests the panel that the panel key opens, found as the Canvas named "DevToolsUnlocked Panel";
 * Click, Type and Field act on its buttons and input field. It covers the six config keys and the
 * scale clamp, opening and closing with the key and after a rebind, and running commands or
 * completing their arguments. It also covers the two-click confirm, the resize grip, starred lines
 * kept across a restart, hover help, and the way the game's input is held off while the panel is
 * open.
 */
using System.IO;
using System.Linq;
using DevToolsUnlocked;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using Xunit;

namespace Tests;

public class PanelTests : GameTest
{
    static string ConfigFile => Path.Combine(BepInEx.Paths.ConfigPath, Plugin.PluginGuid + ".cfg");

    [Fact]
    public void LoadingWritesTheSixSettingsAndClampsThePanelScale()
    {
        // Takes the first word of each "key = value" line, in file order.
        string[] keys = File.ReadAllLines(ConfigFile).Where(l => l.Contains(" = ")).Select(l => l.Split(' ')[0]).ToArray();
        Assert.Equal(["BindingOverrides", "ClientCommands", "Favorites", "Scale", "AllowAchievementCommands", "RequireConfirm"], keys);

        // Saving Scale = 7 and restarting gives a canvas scaleFactor of 3.
        File.WriteAllText(ConfigFile, File.ReadAllText(ConfigFile).Replace("Scale = 1", "Scale = 7"));
        Start(keepConfig: true);
        Press(Key.F8);
        Assert.Equal(3f, Panel.GetComponent<Canvas>().scaleFactor);
    }

    [Fact]
    public void ThePanelKeyTogglesThePanelAndFollowsARebind()
    {
        Press(Key.F8);
        Assert.True(Panel.activeSelf);
        Press(Key.F8);
        // Closing destroys the panel object, so Panel is null rather than an inactive object.
        Assert.Null(Panel);

        World.ControlsMenu.SetActive(true);
        Frame.Run();
        var row = World.ControlsMenu.GetComponentInChildren<DevToolsRow>();
        row.GetComponentInChildren<UnityEngine.InputSystem.Samples.RebindUI.RebindActionUI>().StartInteractiveRebind();
        Press(Key.K);
        Assert.Equal("K", Plugin.PanelKeyName());
        // After the rebind to K, F8 no longer opens the panel and K does.
        Press(Key.F8);
        Assert.Null(Panel);
        Press(Key.K);
        Assert.NotNull(Panel);

        // K typed into the panel's field is text, not the panel key; F-keys still reach it.
        Type("/spawn");
        Press(Key.K);
        Assert.NotNull(Panel);
    }

    [Fact]
    public void AListedCommandRunsAndItsReplyShowsInTheLog()
    {
        Press(Key.F8);
        Click("/islands");
        Assert.Contains("Islands: StarterIsland, CoralReef, MiniIslandA, MiniIslandB", PanelText);

        // A command with arguments goes to the field, with the names its argument takes.
        Click("/spawn <item>");
        // A command with arguments is not run; the command and a space go into the field, and
        // typing "sh" offers "shark" as a button.
        Assert.Equal("/spawn ", Field.text);
        Type("sh");
        Click("shark");
        // Enter runs the field's line, clears the field and adds the line to ChatHistory, the same
        // history the chat uses.
        Press(Key.Enter);
        Assert.Single(World.Server.Spawned);
        Assert.Equal("", Field.text);
        Assert.Equal("/spawn shark", ChatHistory.Last);
    }

    [Fact]
    public void ADestructiveCommandRunsOnlyOnTheSecondClick()
    {
        Press(Key.F8);
        Click("/noskins");
        // The first click only arms the command; clicking "Click again" runs it and removes the
        // prompt.
        Assert.Contains("Click again: /noskins", PanelText);
        Assert.NotEmpty(SkinTools.Owned(1));
        Click("Click again");
        Assert.Empty(SkinTools.Owned(1));
        Assert.DoesNotContain("Click again", PanelText);
    }

    [Fact]
    public void TheResizeGripMovesOnlyTheBottomRightCorner()
    {
        Press(Key.F8);
        var grip = Panel.GetComponentsInChildren<UnityEngine.EventSystems.IDragHandler>().Cast<Component>().First(c => c.gameObject.name == "Resize");
        var window = (RectTransform)grip.transform.parent;
        var corners = new Vector3[4];
        window.GetWorldCorners(corners);
        Vector3 topLeft = corners[1];
        ((UnityEngine.EventSystems.IDragHandler)grip).OnDrag(new(null) { delta = new Vector2(100, -50) });
        window.GetWorldCorners(corners);
        Assert.Equal(topLeft, corners[1]);
        Assert.Equal(new Vector2(1200, 810), window.sizeDelta);
    }

    [Fact]
    public void AStarredLineIsBackAfterARestart()
    {
        Press(Key.F8);
        Type("/money 5");
        // Star saves the field's text; after the restart it is a button that runs /money 5 and
        // adds 5 dollars.
        Click("Star");
        Start(keepConfig: true);
        Press(Key.F8);
        Click("/money 5");
        Assert.Equal(5, MoneyManager.Dollars);
    }

    [Fact]
    public void HoveringACommandShowsItsHelp()
    {
        Press(Key.F8);
        var button = Panel.GetComponentsInChildren<UnityEngine.UI.Button>().First(b => b.GetComponentInChildren<TMPro.TMP_Text>().text == "/roll");
        // Hover help replaces the footer text, and leaving the button brings back "F8 closes the
        // panel".
        button.GetComponent<UnityEngine.EventSystems.IPointerEnterHandler>().OnPointerEnter(null);
        Assert.Contains("Rolls the slot machine on this island without feeding it", PanelText);
        button.GetComponent<UnityEngine.EventSystems.IPointerExitHandler>().OnPointerExit(null);
        Assert.Contains("F8 closes the panel", PanelText);
    }

    [Fact]
    public void WhileThePanelIsOpenTheGameIsLockedOut()
    {
        Press(Key.F8);
        // While the panel is open, the player is blocked, the cursor is free and the chat box
        // won't start typing.
        Assert.True(World.Local.BlockInputs);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);

        ChatManager.Instance.ToggleChat(true);
        Assert.False(ChatManager.IsTyping);

        InputAction jump = GameInfo.Input.actions.FindAction("Jump");
        // While the field has focus, Jump is disabled but Pause stays enabled, and Jump comes back
        // once the field loses focus.
        Type("x");
        Assert.False(jump.enabled);
        Assert.True(GameInfo.Input.actions.FindAction("Pause").enabled);
        Field.DeactivateInputField();
        Frame.Run();
        Assert.True(jump.enabled);

        // Escape closes the panel without pausing the game and clears BlockInputs.
        Press(Key.Escape);
        Assert.Null(Panel);
        Assert.False(PauseManager.IsPaused);
        Assert.False(World.Local.BlockInputs);
    }
}
