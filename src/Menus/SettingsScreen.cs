/*
 * Binds the settings panel's volume sliders, square-notation toggle and language picker to the
 * game's settings, pushes volume changes to the sound system and refreshes the labels. Slider
 * values are divided by 20 when stored and multiplied by 20 when shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using Goodies;
using Lean.Localization;
using Pawnbarian.Presentation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pawnbarian.Menus
{
    public class SettingsScreen : MenuScreen
    {
        [SerializeField] Game game;
        [SerializeField] Slider masterVolume;
        [SerializeField] Slider musicVolume;
        [SerializeField] Slider effectsVolume;
        [SerializeField] TextMeshProUGUI squareNotationLabel;
        [SerializeField] TextMeshProUGUI languageLabel;

        bool isInitialized = false;

        protected override void Start()
        {
            masterVolume.value = NormalizeFromOne(game.Settings.MasterVolume);
            musicVolume.value = NormalizeFromOne(game.Settings.MusicVolume);
            effectsVolume.value = NormalizeFromOne(game.Settings.EffectsVolume);

            UpdateSquareNotationLabel(game.Settings.ShowSquareNotation);
            UpdateLanguageLabel(game.Settings.Language);

            base.Start();
        }

        public void SetMasterVolume(float value)
        {
            game.Settings.MasterVolume = NormalizeToOne(value);
            GameSound.instance.UpdateMasterVolume();
        }
    
        public void SetMusicVolume(float value)
        {
            game.Settings.MusicVolume = NormalizeToOne(value);
            GameSound.instance.UpdateMusicVolume();
        }
    
        public void SetEffectsVolume(float value)
        {
            game.Settings.EffectsVolume = NormalizeToOne(value);
            GameSound.instance.UpdateEffectsVolume();

            // The first call only marks the screen initialized and plays no sound; every later
            // effects-volume change plays the preview.
            if (isInitialized)
            {
                RuntimeManager.PlayOneShot(sfxVolumeTest);
            }
            else
            {
                isInitialized = true;
            }
        }

        /// <summary>
        /// FMOD event played as the effects-volume preview.
        /// </summary>
        Guid sfxVolumeTest = new("{b4afce7d-6720-4fb6-9cf5-055a291b8494}");

        /// <summary>
        /// Example: a slider at -40 stores -2, and a stored -2 shows as -40 again.
        /// </summary>
        private float NormalizeToOne(float originalValue) => originalValue / 20; //from [-80, 0] to [-4, 0]

        private float NormalizeFromOne(float originalValue) => originalValue * 20; //from [-4, 0] to [-80, 0]

        public void NextSquareNotation()
        {
            game.Settings.ShowSquareNotation = !game.Settings.ShowSquareNotation;
            // The board event lets listeners redraw square notation after the setting flips.
            game.Board.InvokeSquareNotationToggled();
            UpdateSquareNotationLabel(game.Settings.ShowSquareNotation);
        }

        public void NextLanguage(bool cycleForwards)
        {
            List<string> languages = game.Languages;

            // A language missing from the list gives index -1, so cycling forwards lands on the
            // first entry.
            int index = languages.IndexOf(game.Settings.Language);
            int dir = cycleForwards ? 1 : -1;

            index = (index + dir).Modulo(languages.Count);

            var newLanguage = languages[index];
            UpdateLanguageLabel(newLanguage);
            game.Settings.Language = newLanguage;
        }

        private void UpdateSquareNotationLabel(bool showSquareNotation)
        {
            // The Yes and No text comes from the localization tables, so it follows the chosen
            // language.
            squareNotationLabel.text = showSquareNotation ? LeanLocalization.GetTranslationText("Settings/Yes") : LeanLocalization.GetTranslationText("Settings/No");
        }    
        
        private void UpdateLanguageLabel(string language)
        {
            languageLabel.text = language;
        }    
    }
}
