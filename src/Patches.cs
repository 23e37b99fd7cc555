/*
 * Copies every chat message shown through ChatManager.ChatMessage into the dev panel log, passes
 * it on to Remote, and declares a component holding a source Transform.
 */
using System;
using System.Reflection.Emit;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.UI;
using HarmonyLib;

namespace DevToolsUnlocked
{
    [HarmonyPatch(typeof(ChatManager), "ChatMessage", new Type[] { typeof(string) })]
    static class ChatMessagePatch
    {
        static void Postfix(string message)
        {
            DevPanel.AddLog(message);
            Remote.OnChatLine(message);
        }
    }


    public class DevToolsRow : MonoBehaviour
    {
        public Transform Source;
    }
}
