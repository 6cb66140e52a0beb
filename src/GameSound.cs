namespace Pawnbarian
{
    using System;
    using System.Collections.Generic;
    using FMOD.Studio;
    using FMODUnity;
    using UnityEngine;

    /// <summary>
    /// The scene's sound object: the game state the music follows, one event instance per GUID,
    /// and the bus volumes taken from Settings.
    /// </summary>
    public class GameSound : MonoBehaviour
    {
        public enum State
        {
            Menu,
            Game,
        }

        public static GameSound instance;

        [SerializeField] private Game game;
        private readonly Dictionary<Guid, EventInstance> eventByGuid = new Dictionary<Guid, EventInstance>();

        public State GameState { get; private set; }

        private void Awake()
        {
            instance = this;
        }

        private void Start()
        {
            UpdateMasterVolume();
            UpdateMusicVolume();
            UpdateEffectsVolume();
        }

        public void SetGameState(State state)
        {
            GameState = state;
        }

        /// <summary>
        /// The same GUID gives the same instance, so an event started in one call can be stopped
        /// in another.
        /// </summary>
        public EventInstance GetEvent(Guid guid)
        {
            if (!eventByGuid.TryGetValue(guid, out var eventInstance))
            {
                eventInstance = RuntimeManager.CreateInstance(guid);
                eventByGuid[guid] = eventInstance;
            }
            return eventInstance;
        }

        public void UpdateMasterVolume() => SetBusVolume("bus:/", game.Settings.MasterVolume);
        public void UpdateMusicVolume() => SetBusVolume("bus:/Music", game.Settings.MusicVolume);
        public void UpdateEffectsVolume() => SetBusVolume("bus:/Effects", game.Settings.EffectsVolume);

        /// <summary>
        /// Settings keep a volume as decibels divided by 20, so the bus gain is ten to that power.
        /// </summary>
        private void SetBusVolume(string bus, float volume)
        {
            RuntimeManager.GetBus(bus).setVolume(MathF.Pow(10f, volume));
        }
    }
}
