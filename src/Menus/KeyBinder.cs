/*
 * Drives one rebindable key row: it shows the action's current key and, when clicked, waits for a
 * new keyboard key and stores it. All instances share a static list, so focusing one row cancels
 * any rebind running on the others. The label updates both after its own rebind and on
 * Settings.KeyBindingChanged, filtered by action id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Lean.Localization;
using Pawnbarian.Presentation;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Pawnbarian.Menus
{
    public class KeyBinder : MonoBehaviour, IPointerClickHandler
    {
        /// <summary>
        /// These control names are shown as symbols; any other name is shown uppercased.
        /// </summary>
        static Dictionary<string, string> keyNames = new()
        {
            { "backquote", "`" },
            { "leftArrow", "←" },
            { "upArrow", "↑" },
            { "rightArrow", "→" },
            { "downArrow", "↓" },
        };
        static List<KeyBinder> keyBinders = new();

        [SerializeField] InputActionReference inputAction;
        [SerializeField] TextMeshProUGUI actionTitle;
        [SerializeField] TextMeshProUGUI keyName;
        [SerializeField] Image background;
        [SerializeField] Game game;
        bool isFocused;

        InputActionRebindingExtensions.RebindingOperation rebindingOperation;

        string ActionName => inputAction.action.name;
        
        void Start()
        {
            this.actionTitle.text = $"Keys/{ActionName}".Localized();
            // The displayed key comes from the first binding of the game's rebindable copy of the
            // action, preferring its override path when one is set.
            var firstBinding = game.rebindableInputActionByName[inputAction.action.name].bindings.First();
            var controlName = string.IsNullOrWhiteSpace(firstBinding.overridePath) ? firstBinding.path : firstBinding.overridePath;
            UpdateKeyNameText(inputAction.action, controlName);
            keyBinders.Add(this);
            game.Settings.KeyBindingChanged += UpdateKeyNameText;
        }

        void UpdateKeyNameText(InputAction action, string fullControlName)
        {
            if (inputAction.action.id != action.id) return;
            // Example: "<Keyboard>/leftArrow" becomes "leftArrow", then "←", shown as "[ ← ]";
            // "<Keyboard>/q" is shown as "[ Q ]".
            var controlName = fullControlName.Split('/').Last();
            if (keyNames.ContainsKey(controlName))
            {
                controlName = keyNames[controlName];
            }
            this.keyName.text = $"[ {controlName.ToUpper()} ]";
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Ignores missing events and every button except the left one.
            if (eventData == null || eventData.button != PointerEventData.InputButton.Left) return;
            ToggleFocus();
        }

        void ToggleFocus()
        {
            if (isFocused)
            {
                LoseFocus();
                return;
            }

            GainFocus();
            // Accepts keyboard controls only, excluding anyKey, escape and printScreen, and adds a
            // new binding rather than overwriting one.
            rebindingOperation = inputAction.action
                .PerformInteractiveRebinding()
                .WithRebindAddingNewBinding()
                .WithControlsHavingToMatchPath("<Keyboard>")
                .WithControlsExcluding("<Keyboard>/anyKey")
                .WithControlsExcluding("<Keyboard>/escape")
                .WithControlsExcluding("<Keyboard>/printScreen")
                .Start();
            rebindingOperation.OnApplyBinding((operation, overrideBindingPath) =>
            {
                Debug.Log("Binding applied: " + overrideBindingPath);
                // The binding is stored, applied and shown, and then LoseFocus cancels and
                // disposes the operation.
                game.Settings.StoreKeyBinding(inputAction.action, overrideBindingPath);
                game.Settings.ChangeKeyBinding(inputAction.action, overrideBindingPath);
                UpdateKeyNameText(inputAction.action, overrideBindingPath);
                LoseFocus();
            });
        }

        void GainFocus()
        {
            // Includes this instance, so any earlier operation of its own is cancelled before a
            // new one starts.
            foreach (var binder in keyBinders)
            {
                binder.LoseFocus();
            }

            isFocused = true;
            this.background.DOFade(0.15f, 0.2f);
        }

        void LoseFocus()
        {
            // Before the first click there is no operation, so both calls are skipped.
            rebindingOperation?.Cancel();
            rebindingOperation?.Dispose();
            isFocused = false;
            this.background.DOFade(0f, 0.2f);
        }

        void OnDisable()
        {
            // Disabling the row cancels a pending rebind.
            LoseFocus();
        }

        /// <summary>
        /// Leaves the shared list when destroyed, so GainFocus no longer reaches this instance.
        /// </summary>
        void OnDestroy() => keyBinders.Remove(this);
    }
}
