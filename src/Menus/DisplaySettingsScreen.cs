/*
 * Cycles resolution, screen mode and FPS limit, applying each change at once to Unity's Screen or
 * the game's Settings and rewriting the matching label. Resolution and screen-mode changes also
 * reapply the FPS mode and refresh its label.
 */
using System.Linq;
using Goodies;
using Lean.Localization;
using TMPro;
using UnityEngine;

namespace Pawnbarian.Menus
{
	public class DisplaySettingsScreen : MenuScreen
	{
		[SerializeField]
		Game game;

		[SerializeField]
		TextMeshProUGUI resolutionLabel;

		[SerializeField]
		TextMeshProUGUI screenModeLabel;

		[SerializeField]
		TextMeshProUGUI fpsLabel;

		Resolution resolution;

		protected override void Start()
		{
			// Windowed mode reports the window size; other modes report the display's current
			// resolution.
			if (Screen.fullScreenMode == FullScreenMode.Windowed)
			{
				UpdateResolutionLabel(
					new Resolution
					{
						width = Screen.width,
						height = Screen.height
					});
			}
			else
			{
				UpdateResolutionLabel(Screen.currentResolution);
			}

			UpdateScreenModeLabel(Screen.fullScreenMode);
			UpdateFPSLabel(game.Settings.FPSMode);

			base.Start();
		}

		public void NextResolution(bool cycleForwards)
		{
			var resolutions = game.Settings.AvailableResolutions;

			var currentWidth = Screen.fullScreenMode == FullScreenMode.Windowed ? Screen.width : Screen.currentResolution.width;
			var currentHeight = Screen.fullScreenMode == FullScreenMode.Windowed ? Screen.height : Screen.currentResolution.height;

			// If the current size is not in the list, FindIndex gives -1, so cycling forward lands
			// on the first entry.
			var resIndex = resolutions.FindIndex(resolution => resolution.width == currentWidth && resolution.height == currentHeight);

			var direction = cycleForwards ? 1 : -1;
			resIndex = (resIndex + direction).Modulo(resolutions.Count);

			resolution = resolutions[resIndex];
			Screen.SetResolution(resolution.width, resolution.height, Screen.fullScreenMode);
			UpdateResolutionLabel(resolution);

			game.Settings.SetFPSMode();
			UpdateFPSLabel(game.Settings.FPSMode);
		}

		public void NextScreenMode(bool cycleForwards)
		{
			var modes = game.Settings.ScreenModes;
			var modeIndex = modes.IndexOf(Screen.fullScreenMode);

			var direction = cycleForwards ? 1 : -1;

			modeIndex = (modeIndex + direction).Modulo(modes.Count);

			var mode = modes[modeIndex];
			// Keeps the display's current resolution and changes only the mode.
			Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, mode);
			UpdateScreenModeLabel(mode);
			UpdateResolutionLabel(Screen.currentResolution);

			game.Settings.SetFPSMode();
			UpdateFPSLabel(game.Settings.FPSMode);
		}

		public void NextFPSMode(bool cycleForwards)
		{
			// Cycles over the FPSLimitMode values from EnumValues with wrap-around and stores the
			// choice in Settings before applying it.
			var modes = Utilities.EnumValues<Settings.FPSLimitMode>().ToList();
			var modeIndex = modes.IndexOf(game.Settings.FPSMode);

			var direction = cycleForwards ? 1 : -1;

			modeIndex = (modeIndex + direction).Modulo(modes.Count);

			var mode = modes[modeIndex];

			game.Settings.FPSMode = mode;
			game.Settings.SetFPSMode();
			UpdateFPSLabel(mode);
		}

		void UpdateResolutionLabel(Resolution resolution)
		{
			resolutionLabel.text = $"{resolution.width} x {resolution.height}";
		}

		void UpdateScreenModeLabel(FullScreenMode mode)
		{
			// The label key is built from the enum value's name.
			screenModeLabel.text = LeanLocalization.GetTranslationText($"Settings/ScreenMode/{mode}");
		}

		void UpdateFPSLabel(Settings.FPSLimitMode mode)
		{
			fpsLabel.text = LeanLocalization.GetTranslationText($"Settings/FPSMode/{mode}");
		}
	}
}
