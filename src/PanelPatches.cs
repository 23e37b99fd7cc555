using HarmonyLib;

namespace DevToolsUnlocked
{
    // ------------------------------------------------------------------ gameplay lockout

    /// <summary>While the panel is open, the player's inputs are blocked.</summary>
    [HarmonyPatch(typeof(Player), "BlockInputs", MethodType.Getter)]
    internal static class BlockInputsPatch
    {
        private static void Postfix(ref bool __result)
        {
            // Only forces true; a block the game sets itself is never lifted.
            if (DevPanel.IsOpen) __result = true;
        }
    }

    /// <summary>Chat can't be opened while the panel is open; closing it still works.</summary>
    [HarmonyPatch(typeof(ChatManager), "ToggleChat")]
    internal static class ToggleChatPatch
    {
        /// <summary>
        /// Only opening (to == true) is cancelled; closing the chat still runs the original.
        /// </summary>
        private static bool Prefix(bool to) { return !(to && DevPanel.IsOpen); }
    }

    /// <summary>While the panel is open, pause closes it instead of pausing the game.</summary>
    [HarmonyPatch(typeof(PauseManager), "PauseInput")]
    internal static class PauseInputPatch
    {
        private static bool Prefix()
        {
            if (!DevPanel.IsOpen) return true;
            DevPanel.Close();
            // Skipping the original means one press only closes the panel and doesn't also pause.
            return false;
        }
    }
}
