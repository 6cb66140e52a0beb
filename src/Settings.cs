/*
 * Stores player preferences in Unity PlayerPrefs and applies some of them to the engine. Most
 * properties read their key, with a default, on every get and write it on every set, so nothing is
 * cached in this object. Key bindings are saved under the action name prefixed with N and applied
 * as binding overrides. Listeners hear about each change through KeyBindingChanged. SetFPSMode
 * turns the stored frame-rate mode into vSync and target frame-rate values.
 */
namespace Pawnbarian
{
    using Goodies;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.InputSystem;

    public class Settings
    {
        /// <summary>
        /// Private backing delegate: outside code can only subscribe, while ChangeKeyBinding and
        /// ResetKeys raise it.
        /// </summary>
        private Action<InputAction, string> keyBindingChanged;
        public event Action<InputAction, string> KeyBindingChanged { add { keyBindingChanged += value; } remove { keyBindingChanged -= value; } }
        /// <summary>
        /// Plain public delegate field, invoked by the ShowGamepadHints setter after the new value
        /// is saved.
        /// </summary>
        public Action<bool> ShowGamepadHintsChanged;

        /// <summary>
        /// VSync modes sync to every first, second or third vertical blank; Soft modes turn vSync
        /// off and only cap the frame rate. Members are saved by name, so renaming one makes stored
        /// values fall back to VSync1.
        /// </summary>
        public enum FPSLimitMode
        {
            VSync1,
            VSync2,
            VSync3,
            Soft1,
            Soft2,
            Soft3,
        }

        private readonly List<FullScreenMode> screenModes = new() { FullScreenMode.ExclusiveFullScreen, FullScreenMode.FullScreenWindow, FullScreenMode.Windowed };

        /// <summary>
        /// Built fresh on each get. Portrait modes are dropped, and for each width and height pair
        /// only the last entry Screen.resolutions lists is kept. For example, 1920x1080 at 60 Hz
        /// followed by 1920x1080 at 144 Hz keeps the 144 Hz entry.
        /// </summary>
        public List<Resolution> AvailableResolutions
        {
            get
            {
                return Screen.resolutions
                    .Where(resolution => resolution.width >= resolution.height)
                    .GroupBy(resolution => (resolution.width, resolution.height))
                    .Select(grouping => grouping.Last())
                    .ToList();
            }
        }

        public List<FullScreenMode> ScreenModes { get { return screenModes; } }

        public FPSLimitMode FPSMode
        {
            get
            {
                // A missing or unparsable stored string reads as VSync1.
                if (!Enum.TryParse(PlayerPrefs.GetString("FPSMode", "VSync1"), out FPSLimitMode mode))
                {
                    mode = FPSLimitMode.VSync1;
                }
                return mode;
            }
            set
            {
                PlayerPrefs.SetString("FPSMode", value.ToString());
            }
        }

        public float MasterVolume
        {
            get
            {
                return PlayerPrefs.GetFloat("MasterVolume", 0.75f);
            }
            set
            {
                PlayerPrefs.SetFloat("MasterVolume", value);
            }
        }

        public float MusicVolume
        {
            get
            {
                return PlayerPrefs.GetFloat("MusicVolume", 0.75f);
            }
            set
            {
                PlayerPrefs.SetFloat("MusicVolume", value);
            }
        }

        public float EffectsVolume
        {
            get
            {
                return PlayerPrefs.GetFloat("EffectsVolume", 0.75f);
            }
            set
            {
                PlayerPrefs.SetFloat("EffectsVolume", value);
            }
        }

        /// <summary>
        /// True once any language was written, even English, which is how the loader tells a chosen
        /// language from a default.
        /// </summary>
        public bool IsLanguageSet => PlayerPrefs.HasKey("Language");

        public string Language
        {
            get
            {
                // The default string matches the loader's English fallback, which needs no file.
                return PlayerPrefs.GetString("Language", "English");
            }
            set
            {
                PlayerPrefs.SetString("Language", value);
            }
        }

        public int SelectedChain
        {
            get
            {
                return PlayerPrefs.GetInt("SelectedChain", 0);
            }
            set
            {
                PlayerPrefs.SetInt("SelectedChain", value);
            }
        }

        public string SelectedDungeon
        {
            get
            {
                // Defaults follow the type/name id form, matching how PlayerType builds Id.
                return PlayerPrefs.GetString("SelectedDungeon", "Dungeon/Tutorial");
            }
            set
            {
                PlayerPrefs.SetString("SelectedDungeon", value);
            }
        }

        public string SelectedCharacter
        {
            get
            {
                return PlayerPrefs.GetString("SelectedCharacter", "PlayerType/Pawnbarian");
            }
            set
            {
                PlayerPrefs.SetString("SelectedCharacter", value);
            }
        }

        public bool ShowSquareNotation
        {
            get
            {
                // Stored as 1 or 0; any other stored integer reads as false.
                return PlayerPrefs.GetInt("ShowSquareNotation", 0) == 1;
            }
            set
            {
                PlayerPrefs.SetInt("ShowSquareNotation", value ? 1 : 0);
            }
        }

        public bool ShowGamepadHints
        {
            get
            {
                // Defaults to 1, so hints show until the player turns them off.
                return PlayerPrefs.GetInt("ShowGamepadHints", 1) == 1;
            }
            set
            {
                PlayerPrefs.SetInt("ShowGamepadHints", value ? 1 : 0);
                // Raised on every set, even when the value did not change.
                ShowGamepadHintsChanged?.Invoke(value);
            }
        }

        public void StoreKeyBinding(InputAction action, string bindingPath)
        {
            // Only persists the path; the action itself is not changed.
            PlayerPrefs.SetString($"N{action.name}", bindingPath);
        }

        /// <summary>
        /// Applies the override and notifies listeners but does not persist it; LoadKeys pairs it
        /// with StoreKeyBinding so the saved and active bindings agree.
        /// </summary>
        public void ChangeKeyBinding(InputAction action, string overrideBindingPath)
        {
            action.ApplyBindingOverride(overrideBindingPath);
            keyBindingChanged?.Invoke(action, overrideBindingPath);
        }

        /// <summary>
        /// Example: at a 60 Hz refresh, VSync3 sets vSyncCount to 3 and target 20, while Soft3 sets
        /// vSyncCount to 0 with the same target of 20.
        /// </summary>
        public void SetFPSMode()
        {
            switch (FPSMode)
            {
                case FPSLimitMode.VSync1:
                    QualitySettings.vSyncCount = 1;
                    Application.targetFrameRate = Screen.currentResolution.refreshRate;
                    break;

                case FPSLimitMode.VSync2:
                    QualitySettings.vSyncCount = 2;
                    Application.targetFrameRate = Mathf.RoundToInt(Screen.currentResolution.refreshRate / 2f);
                    break;

                case FPSLimitMode.VSync3:
                    QualitySettings.vSyncCount = 3;
                    Application.targetFrameRate = Mathf.RoundToInt(Screen.currentResolution.refreshRate / 3f);
                    break;

                case FPSLimitMode.Soft1:
                    QualitySettings.vSyncCount = 0;
                    Application.targetFrameRate = Screen.currentResolution.refreshRate;
                    break;

                case FPSLimitMode.Soft2:
                    QualitySettings.vSyncCount = 0;
                    Application.targetFrameRate = Mathf.RoundToInt(Screen.currentResolution.refreshRate / 2f);
                    break;

                case FPSLimitMode.Soft3:
                    QualitySettings.vSyncCount = 0;
                    Application.targetFrameRate = Mathf.RoundToInt(Screen.currentResolution.refreshRate / 3f);
                    break;
            }
        }

        public void ResetKeys()
        {
            foreach (var (_, action) in Game.instance.rebindableInputActionByName)
            {
                // The action's first binding path is taken as its default; First throws for an
                // action with no bindings.
                action.RemoveAllBindingOverrides();
                var defaultBindingPath = action.bindings.First().path;
                // Saving the default makes a later LoadKeys restore it instead of an old custom
                // path.
                StoreKeyBinding(action, defaultBindingPath);
                keyBindingChanged?.Invoke(action, defaultBindingPath);
            }
        }

        public void LoadKeys()
        {
            foreach (var (name, action) in Game.instance.rebindableInputActionByName)
            {
                var defaultBindingPath = action.bindings[0].path;
                // Reads N plus the dictionary key, while StoreKeyBinding writes N plus
                // action.name, so stored values are found only when the dictionary is keyed by
                // action name. With no stored value the first binding path is used.
                var bindingPath = PlayerPrefs.GetString($"N{name}", defaultBindingPath);
                StoreKeyBinding(action, bindingPath);
                ChangeKeyBinding(action, bindingPath);
            }
        }
    }
}
