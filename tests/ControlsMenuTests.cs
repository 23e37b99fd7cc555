/*
 * Opens the game's controls menu by switching it off and on and then running a frame, and inspects
 * the DevToolsRow placed in it. Checks that reopening doesn't add a second row, which column and
 * position the row takes, that a rebind made through the row's RebindActionUI survives a restart
 * with keepConfig, and that the row's label follows LocalizationSettings.SelectedLocale.
 */
using System.Linq;
using DevToolsUnlocked;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Samples.RebindUI;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using Xunit;

namespace Tests;

public class ControlsMenuTests : GameTest
{
    void OpenMenu()
    {
        // Switching off first makes each call a fresh activation, so whatever runs on opening runs
        // every time.
        World.ControlsMenu.SetActive(false);
        World.ControlsMenu.SetActive(true);
        Frame.Run();
    }

    [Fact]
    public void ThePanelKeysRowIsAddedOnceToTheShortestColumn()
    {
        OpenMenu();
        // The menu is opened twice; Single fails if the second opening added another row.
        OpenMenu();
        DevToolsRow row = World.ControlsMenu.GetComponentsInChildren<DevToolsRow>().Single();
        // The row lands in Column2 at sibling index 1, and its texts are the label, the key and an
        // empty third text.
        Assert.Equal("Column2", row.transform.parent.name);
        Assert.Equal(1, row.transform.GetSiblingIndex());
        Assert.Equal(["Dev Tools Panel", "F8", ""], row.GetComponentsInChildren<TMP_Text>().Select(t => t.text));

    }

    [Fact]
    public void ARebindIsSavedAndLoadedAtTheNextStart()
    {
        OpenMenu();
        World.ControlsMenu.GetComponentInChildren<DevToolsRow>().GetComponentInChildren<RebindActionUI>().StartInteractiveRebind();
        Press(Key.J);
        Assert.Equal("J", Plugin.PanelKeyName());

        // A restart with the saved config must load the J binding before the menu is opened.
        World = Start(keepConfig: true);
        Assert.Equal("J", Plugin.PanelKeyName());
        OpenMenu();
        Assert.Contains("J", World.ControlsMenu.GetComponentInChildren<DevToolsRow>().GetComponentsInChildren<TMP_Text>().Select(t => t.text));
    }

    [Fact]
    public void TheRowsLabelFollowsTheGamesLanguage()
    {
        OpenMenu();
        // Changing the locale updates the label while the menu stays open.
        LocalizationSettings.SelectedLocale = Locale.CreateLocale("fr");
        Assert.Equal("Panneau des outils de dév", World.ControlsMenu.GetComponentInChildren<DevToolsRow>().GetComponentInChildren<TMP_Text>().text);
        LocalizationSettings.SelectedLocale = Locale.CreateLocale("es-AR");
        Assert.Equal("Panel de herramientas de desarrollo", World.ControlsMenu.GetComponentInChildren<DevToolsRow>().GetComponentInChildren<TMP_Text>().text);
    }
}
