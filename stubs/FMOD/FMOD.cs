// Stand-in for the FMOD Studio sound engine and its Unity integration: no audio here; sounds played, instance starts and stops, and bus volumes are recorded.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FMOD.Studio
{
	public enum STOP_MODE
	{
		ALLOWFADEOUT,
	}

	/// <summary>A playable instance of one event; the default value is an invalid handle that ignores calls.</summary>
	public readonly struct EventInstance
	{
		readonly string eventId;

		internal EventInstance(string eventId) => this.eventId = eventId;

		public bool isValid() => eventId != null;

		public void start()
		{
			if (eventId != null) FMODUnity.RuntimeManager.Played.Add(eventId);
		}

		public void stop(STOP_MODE mode)
		{
			if (eventId != null) FMODUnity.RuntimeManager.Stopped.Add(eventId);
		}
	}

	/// <summary>A mixer bus, named by its path (such as "bus:/Music").</summary>
	public readonly struct Bus
	{
		readonly string path;

		internal Bus(string path) => this.path = path;

		public void setVolume(float volume) => FMODUnity.RuntimeManager.BusVolumes[path] = volume;
	}
}

namespace FMODUnity
{
	using FMOD.Studio;

	public static class RuntimeManager
	{
		/// <summary>What was played, in order: one-shot event ids and paths, and the ids of started instances.</summary>
		public static readonly List<string> Played = new();
		/// <summary>The event ids of stopped instances, in order.</summary>
		public static readonly List<string> Stopped = new();
		public static readonly Dictionary<string, float> BusVolumes = new();

		static RuntimeManager()
		{
			Host.Resetting += () =>
			{
				Played.Clear();
				Stopped.Clear();
				BusVolumes.Clear();
			};
		}

		public static void PlayOneShot(Guid eventId) => Played.Add(eventId.ToString());

		public static void PlayOneShot(string eventPath) => Played.Add(eventPath);

		public static EventInstance CreateInstance(Guid eventId) => new(eventId.ToString());

		public static Bus GetBus(string path) => new(path);
	}
}
