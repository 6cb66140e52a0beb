// Stand-in for the Steamworks client, a sign-in and store platform: stats and achievements kept in memory and logged, DLC unpaid.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Steamworks
{
	public static class SteamClient
	{
		static SteamClient()
		{
			// A scene reload leaves the client running; only this session's records are dropped.
			Host.Resetting += () =>
			{
				SteamUserStats.Stats.Clear();
				SteamUserStats.Achievements.Clear();
			};
		}

		public static bool IsValid { get; private set; }

		public static void Init(uint appId)
		{
			IsValid = true;
			Debug.Log($"[Steam] Client started for app {appId}");
		}

		public static void Shutdown() => IsValid = false;

		/// <summary>Every call but Init needs a started client.</summary>
		internal static void Require()
		{
			if (!IsValid) throw new InvalidOperationException("Steam client not initialized");
		}
	}

	public static class SteamApps
	{
		/// <summary>No DLC is owned here.</summary>
		public static bool IsDlcInstalled(uint appId)
		{
			SteamClient.Require();
			return false;
		}
	}

	public static class SteamUserStats
	{
		public static readonly Dictionary<string, int> Stats = new();
		/// <summary>The names of unlocked achievements.</summary>
		public static readonly HashSet<string> Achievements = new();

		public static bool AddStat(string name, int amount) => SetStat(name, (Stats.TryGetValue(name, out var value) ? value : 0) + amount);

		public static bool SetStat(string name, int value)
		{
			SteamClient.Require();
			Stats[name] = value;
			Debug.Log($"[Steam] Stat {name} = {value}");
			return true;
		}
	}
}

namespace Steamworks.Data
{
	public readonly struct Achievement
	{
		readonly string name;

		public Achievement(string name) => this.name = name;

		public bool Trigger()
		{
			SteamClient.Require();
			SteamUserStats.Achievements.Add(name);
			Debug.Log($"[Steam] Achievement {name} unlocked");
			return true;
		}
	}
}
