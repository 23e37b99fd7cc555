/*
 * Adds a rebindable row for the mod's OpenPanel action by cloning the Controls menu row that
 * belongs to the stock template action. A Harmony postfix on RebindActionUI.OnEnable passes each
 * control to Notice, which only queues it. ProcessPending later drains that queue in a fixed
 * sequence: it finds the row, picks a column, skips rows that already have a clone, then clones
 * the row, retargets it to OpenPanel and splices it into the navigation. Init must run first,
 * because Notice ignores every control while _input is null. The Labels list is shared with the
 * language handler so cloned labels can be retitled later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Samples.RebindUI;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

namespace DevToolsUnlocked
{
    // Adds the panel hotkey's own row to the in-game Controls menu, next to the stock rebind rows.
    public static class ControlsMenu
    {
        /// <summary>
        /// Name of the stock action whose row serves as the template; only controls bound to it are
        /// queued.
        /// </summary>
        private const string TemplateAction = "ChangeBait";

        /// <summary>
        /// Set by Init; Inject and Retarget read OpenPanel and its binding ids from it.
        /// </summary>
        private static ModInput _input;

        public static void Init(ModInput input)
        {
            _input = input;
            // Retarget disables the cloned labels' own localizers, so this subscription is what
            // keeps their text in the current language.
            Strings.LanguageChanged += OnLanguageChanged;
        }

        /// <summary>
        /// Called from the OnEnable postfix. It only queues the control, and Pending being a set
        /// means repeated enables queue a component once.
        /// </summary>
        public static void Notice(RebindActionUI ui)
        {
            if (_input != null && ActionName(ui) == TemplateAction)
            {
                Pending.Add(ui);
            }
        }

        public static void ProcessPending()
        {
            if (Pending.Count == 0)
            {
                return;
            }

            // Drains a snapshot so that Notice calls made during the loop go into the next batch,
            // not into the set being iterated. Instantiating a clone enables its RebindActionUI
            // components, which triggers exactly such calls.
            var batch = Pending.ToList();
            Pending.Clear();

            foreach (var ui in batch)
            {
                try
                {
                    // Rechecks because a queued component may have been destroyed, which Unity
                    // reports as null. A queued clone control is skipped here too, since it has
                    // been retargeted to OpenPanel by now.
                    if (ui == null || ActionName(ui) != TemplateAction)
                    {
                        continue;
                    }

                    // Controls inside an earlier clone carry a DevToolsRow ancestor and must not
                    // spawn clones of their own.
                    if (ui.GetComponentInParent<DevToolsRow>(true) != null)
                    {
                        continue;
                    }

                    var row = FindRow(ui.transform);
                    // If no ancestor holds other actions' controls, the climb ends at the root,
                    // and there is no column to insert into.
                    if (row.parent == null)
                    {
                        continue;
                    }

                    var column = FindTargetColumn(row);
                    // Reopening the menu re-enables the template row; this check keeps it to one
                    // clone.
                    if (AlreadyInjected(row))
                    {
                        continue;
                    }

                    Inject(row, column);
                }
                catch (Exception e)
                {
                    Plugin.Log.LogError($"Could not add the DevToolsUnlocked row to the Controls menu: {e}");
                }
            }
        }

        // Climb until the parent also holds controls for other actions.
        private static Transform FindRow(Transform t)
        {
            // For Column > Row > Button, the search starts at Button. Row holds only
            // template-action controls, so it climbs; Column holds other actions, so it stops and
            // returns Row. Several template-action controls in one row stay together this way.
            while (t.parent != null)
            {
                bool SiblingsOwnAControl()
                {
                    bool found = false;
                    // The local function captures t, so each pass re-examines the current parent.
                    foreach (var u in t.parent.GetComponentsInChildren<RebindActionUI>(true))
                    {
                        if (ActionName(u) != TemplateAction)
                        {
                            found = true;
                        }
                    }
                    return found;
                }

                if (SiblingsOwnAControl())
                {
                    break;
                }

                t = t.parent;
            }

            return t;
        }

        // Prefer the sibling column with a layout group that holds the fewest rows.
        private static Transform FindTargetColumn(Transform row)
        {
            var column = row.parent;
            if (column.parent == null)
            {
                return column;
            }

            var chosen = column;
            // Starting from the row's own column count, a sibling wins only with strictly fewer
            // rows. With counts of own 6 and siblings 5 and 4, the sibling with 4 is chosen; ties
            // keep the own column.
            int smallest = RowCount(column);

            foreach (Transform sibling in column.parent)
            {
                if (sibling == column || sibling.GetComponent<LayoutGroup>() == null)
                {
                    continue;
                }

                int count = RowCount(sibling);
                // Siblings with zero rows, such as headers or spacers, are never chosen.
                if (count > 0 && count < smallest)
                {
                    chosen = sibling;
                    smallest = count;
                }
            }

            return chosen;
        }

        /// <summary>
        /// Counts direct children that hold a rebind control anywhere beneath them, inactive ones
        /// included.
        /// </summary>
        private static int RowCount(Transform column) => column.Cast<Transform>().Count(c => c.GetComponentInChildren<RebindActionUI>(true) != null);

        private static bool AlreadyInjected(Transform row)
        {
            var column = row.parent;
            // Every sibling column is searched, because the clone may sit in a different column
            // than its template row.
            IEnumerable<Transform> groups = column.parent != null ? column.parent.Cast<Transform>() : new[] { column };

            foreach (var group in groups)
            {
                foreach (Transform child in group)
                {
                    var existing = child.GetComponent<DevToolsRow>();
                    if (existing != null && existing.Source == row)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private static void Inject(Transform row, Transform column)
        {
            // The clone is placed after the last row in the target column. The anchor's
            // selectables also serve as the pairing source for ChainNavigation.
            var anchor = column.Cast<Transform>().LastOrDefault(c => c.GetComponentInChildren<RebindActionUI>(true) != null) ?? row;
            // childCount is read before Instantiate, so childCount - 1 + 1 puts the clone last.
            int index = anchor.parent == column ? anchor.GetSiblingIndex() : column.childCount - 1;

            var clone = UnityEngine.Object.Instantiate(row.gameObject, column, false);
            clone.name = "DevTools_" + _input.OpenPanel.name;
            // For example, an anchor at index 7 puts the clone at 8, ahead of any non-row children
            // that follow.
            clone.transform.SetSiblingIndex(index + 1);
            // Source records the template row, which AlreadyInjected matches against.
            clone.AddComponent<DevToolsRow>().Source = row;

            Retarget(clone.transform);
            ChainNavigation(anchor, clone.transform);

            Plugin.Log.LogInfo($"Added the DevToolsUnlocked row to the Controls menu under '{column.name}'");
        }

        private static void Retarget(Transform clone)
        {
            var excluded = new HashSet<TextMeshProUGUI>();
            var overlays = new List<Transform>();
            TextMeshProUGUI label = null;

            foreach (var ui in clone.GetComponentsInChildren<RebindActionUI>(true))
            {
                // Reads the template binding before the action is swapped, so a controller slot
                // gets the controller binding id.
                bool gamepad = ui.ResolveActionAndBinding(out var action, out int index)
                    && InputBinding.MaskByGroup(ModInput.ControllerGroup).Matches(action.bindings[index]);

                // Writes the private m_Action and m_BindingId fields through reflection;
                // UpdateBindingDisplay then redraws from the new values.
                ActionField.SetValue(ui, InputActionReference.Create(_input.OpenPanel));
                BindingIdField.SetValue(ui, (gamepad ? ModInput.OpenPanelControllerId : ModInput.OpenPanelKeyboardId).ToString());
                ui.UpdateBindingDisplay();

                // These texts show bindings or prompts, so they are kept out of the fallback label
                // search.
                foreach (var t in new[] { ui.bindingText, ui.rebindPrompt, ui.rebindInfo })
                {
                    if (t != null)
                    {
                        excluded.Add(t);
                    }
                }

                if (ui.rebindOverlay != null)
                {
                    overlays.Add(ui.rebindOverlay.transform);
                }

                // Only an actionLabel inside the clone counts; a reference pointing elsewhere
                // would rename stock text.
                if (label == null && ui.actionLabel != null && ui.actionLabel.transform.IsChildOf(clone))
                {
                    label = ui.actionLabel;
                }
            }

            if (label == null)
            {
                // Fallback: the first text in hierarchy order that is neither excluded nor inside
                // a rebind overlay.
                label = clone.GetComponentsInChildren<TextMeshProUGUI>(true)
                    .FirstOrDefault(t => !excluded.Contains(t) && !overlays.Any(o => t.transform.IsChildOf(o)));
            }

            if (label == null)
            {
                Plugin.Log.LogWarning("No label found in the cloned Controls row");
                return;
            }

            var localized = label.GetComponent<LocalizeStringEvent>();
            if (localized != null)
            {
                // Disabled so the localizer cannot overwrite the new text with the template
                // action's name.
                localized.enabled = false;
            }

            label.text = LabelText();
            Labels.Add(label);
        }

        // Insert the cloned row's selectables into the explicit navigation chain directly below the anchor row.
        private static void ChainNavigation(Transform anchor, Transform clone)
        {
            var originals = anchor.GetComponentsInChildren<Selectable>(true);
            var clones = clone.GetComponentsInChildren<Selectable>(true);
            // Selectables are paired by index, so the anchor and the clone must have the same
            // shape. On a count mismatch, navigation is left untouched.
            if (clones.Length != originals.Length)
            {
                return;
            }

            for (int i = 0; i < originals.Length; i++)
            {
                var original = originals[i];
                // Only explicit links are spliced; other modes are skipped.
                if (original.navigation.mode != Navigation.Mode.Explicit)
                {
                    continue;
                }

                // Saved before the original's down link is overwritten.
                var below = original.navigation.selectOnDown;
                var created = clones[i];

                var cloneNavigation = created.navigation;
                cloneNavigation.mode = Navigation.Mode.Explicit;
                cloneNavigation.selectOnUp = original;
                cloneNavigation.selectOnDown = below;
                cloneNavigation.selectOnLeft = MapWithinRow(original.navigation.selectOnLeft, originals, clones);
                cloneNavigation.selectOnRight = MapWithinRow(original.navigation.selectOnRight, originals, clones);
                created.navigation = cloneNavigation;

                var originalNavigation = original.navigation;
                originalNavigation.selectOnDown = created;
                original.navigation = originalNavigation;

                // Repoints the old neighbour only if it linked back to the original. For example,
                // A↓B with B↑A becomes A↓C, C↑A, C↓B and B↑C, while one-way links elsewhere stay
                // as they are.
                if (below != null && below.navigation.mode == Navigation.Mode.Explicit && below.navigation.selectOnUp == original)
                {
                    var belowNavigation = below.navigation;
                    belowNavigation.selectOnUp = created;
                    below.navigation = belowNavigation;
                }
            }
        }

        private static Selectable MapWithinRow(Selectable target, Selectable[] original, Selectable[] clone)
        {
            // Left and right targets inside the anchor row map to their counterparts in the clone;
            // outside targets, at index -1, are kept.
            int index = Array.IndexOf(original, target);
            return index < 0 ? target : clone[index];
        }

        private static string LabelText() => Strings.Get(Strings.PanelRow);

        // The labels' own localizers are disabled, so refresh their text when the language changes.
        private static void OnLanguageChanged()
        {
            // Destroyed labels compare equal to null, so they are pruned and the list does not
            // grow as menus are rebuilt.
            Labels.RemoveAll(l => l == null);
            foreach (var label in Labels)
            {
                label.text = LabelText();
            }
        }

        /// <summary>
        /// Resolved once, when the type initializes; ActionName and Retarget both depend on these
        /// fields.
        /// </summary>
        private static readonly FieldInfo ActionField = AccessTools.Field(typeof(RebindActionUI), "m_Action");
        private static readonly FieldInfo BindingIdField = AccessTools.Field(typeof(RebindActionUI), "m_BindingId");

        private static readonly HashSet<RebindActionUI> Pending = new HashSet<RebindActionUI>();
        private static readonly List<TextMeshProUGUI> Labels = new List<TextMeshProUGUI>();

        private static string ActionName(RebindActionUI ui)
        {
            var reference = ActionField.GetValue(ui) as InputActionReference;
            // Returns null for a missing reference or action, and null never equals
            // TemplateAction.
            return reference != null && reference.action != null ? reference.action.name : null;
        }
    }

    /// <summary>
    /// Runs after every RebindActionUI enables, so rows are found whenever the menu builds or
    /// reopens.
    /// </summary>
    [HarmonyPatch(typeof(RebindActionUI), "OnEnable")]
    internal static class RebindActionUIOnEnablePatch
    {
        static void Postfix(RebindActionUI __instance) => ControlsMenu.Notice(__instance);
    }
}
