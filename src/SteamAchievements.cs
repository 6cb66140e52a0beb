/*
 * Reports game progress to Steam through one shared instance: the first Bind creates it and starts
 * a retrying connection, after which saved chain progress is uploaded and the supporter DLC is
 * checked. Each Bind hooks the given game's events, so chains, gauntlet depth, wins and losses
 * update Steam stats, and quitting shuts the client down. Steam errors are caught and logged, not
 * thrown.
 */
using DG.Tweening;
using Steamworks;
using Steamworks.Data;
using Pawnbarian.Presentation;
using System;
using System.Collections;
using UnityEngine;

namespace Pawnbarian
{
	public class SteamAchievements
	{
		public static SteamAchievements Instance { get; private set; }
		public event Action ConfirmedSupporter;

		private const uint steamAppId = 0u;
		private const uint steamDlcId = 0u;

		private Game game;
		private bool isConnected = false;
		private bool isConfirmedSupporter = false;


		private SteamAchievements(Game game)
		{
			this.game = game;
			game.StartCoroutine(InitCoroutine(game));
		}

		/// <summary>
		/// Tries to connect up to 10 times, waiting three seconds after each failure; the first
		/// success runs PostInit once and ends the loop, and if every attempt fails it simply
		/// stops, leaving isConnected false.
		/// </summary>
		private IEnumerator InitCoroutine(Game game)
		{
			var retries = 10;
			string tag = "[" + nameof(SteamAchievements) + "." + nameof(InitCoroutine) + "]";
			for (int i = 0; i < retries; i++)
			{
				Debug.Log($"{tag} Connection attempt {i + 1}/{retries}...");
				try
				{
					SteamClient.Init(steamAppId);
					isConnected = true;
				}
				catch (Exception ex)
				{
					Debug.LogError($"{tag} Couldn't connect to Steam: {ex}");
				}

				if (isConnected)
				{
					Debug.Log($"{tag} Successfully connected!");
					PostInit(game);
					break;
				}
				else
				{
					yield return Goodies.CachedWaits.WaitForSeconds(3);
				}
			}
		}

		/// <summary>
		/// Assumes that connection was already established.
		/// </summary>
		private void PostInit(Game game)
		{
			string tag = "[" + nameof(SteamAchievements) + "." + nameof(PostInit) + "]";

			// Saved progress is replayed here so chains conquered before the connection was made
			// still reach Steam.
			foreach (var characterProgress in game.ProgressData.characters)
			{
				var maxChainConquered = game.MaxChainConquered(characterProgress);
				// A negative value means no chain conquered for that character, so nothing is
				// sent.
				if (maxChainConquered >= 0)
				{
					Debug.Log($"{tag} Awarding chain {maxChainConquered} for {characterProgress.id}");
					OnConqueredChain(characterProgress.id, maxChainConquered);
				}
			}

			EnableSupporter();
		}

		private void EnableSupporter()
		{
			try
			{
				// Once confirmed, later calls skip the DLC check and go straight to recoloring and
				// raising ConfirmedSupporter again.
				if (!isConfirmedSupporter)
				{
					Debug.Log("[" + nameof(SteamAchievements) + "." + nameof(EnableSupporter) + "] Checking for DLC...");
					var isInstalled = SteamApps.IsDlcInstalled(steamDlcId);
					if (!isInstalled)
					{
						return;
					}

					Debug.Log("[" + nameof(SteamAchievements) + "." + nameof(EnableSupporter) + "] Supporter Detected");

					isConfirmedSupporter = true;
				}

				game.SetSupporterColor();
				ConfirmedSupporter?.Invoke();
			}
			catch (Exception ex)
			{
				Debug.LogError("[" + nameof(SteamAchievements) + "." + nameof(EnableSupporter) + $"] Couldn't connect to Steam: {ex}");
			}
		}

		public static void Bind(Game game)
		{
			if(Instance == null)
			{
				// Only the first call constructs the instance and starts connecting; later calls
				// reuse it, bind the new game and recheck supporter status.
				Instance = new SteamAchievements(game);
			}

			Instance.BindInstance(game);
			Instance?.EnableSupporter();
		}

		private void BindInstance(Game game)
		{
			this.game = game;
			game.ConqueredChain += OnConqueredChain;
			game.StartedFloor += OnStartedFloor;
			game.WonGame += OnWonGame;
			game.LostGame += OnLostGame;
			game.Quitting += SteamClient.Shutdown;
		}

		private void OnLostGame()
		{
			try
			{
				SteamUserStats.AddStat("global_deaths", 1);
			}
			catch (Exception ex)
			{
				Debug.LogError($"Error when trying to send stuff to Steam: {ex}");
			}
		}

		private void OnWonGame()
		{
			try
			{
				SteamUserStats.AddStat("global_wins", 1);
			}
			catch (Exception ex)
			{
				Debug.LogError($"Error when trying to send stuff to Steam: {ex}");
			}
		}

		private void OnStartedFloor()
		{
			try
			{
				// Depth counts floors past the dungeon's regular count: with FloorCount 5,
				// FloorIndex 5 gives 1 and 6 gives 2, while indices below 5 give 0 or less and
				// send nothing.
				var floorDepth = game.FloorIndex - game.Dungeon.FloorCount + 1;
				if (floorDepth >= 1)
				{
					SteamUserStats.SetStat("gauntlet_" + game.DungeonId, floorDepth);
				}
			}
			catch (Exception ex)
			{
				Debug.LogError($"Error when trying to send stuff to Steam: {ex}");
			}
		}

		private void OnConqueredChain(string characterId, int chain)
		{
			try
			{
				// The per-character achievement fires on any conquest, while the stat is
				// overwritten with the reported chain number.
				new Achievement("chain_0_" + characterId).Trigger();
				SteamUserStats.SetStat("chain_" + characterId, chain);
			}
			catch (Exception ex)
			{
				Debug.LogError($"Error when trying to send stuff to Steam: {ex}");
			}
		}
	}
}
