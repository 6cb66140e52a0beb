// Stand-in for the Unity engine's player loop, time, logging, application services and scene loading (UnityEngine; SceneManager in UnityEngine.SceneManagement), written for this project's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public static class Host
	{
		/// <summary>
		/// Each Step advances time by exactly this many seconds, with no wall clock behind it,
		/// whereas Unity's deltaTime measures the real length of the frame.
		/// </summary>
		public static float FrameDuration = 1f / 60f;
		internal static double now;
		internal static readonly List<Component> starting = new();
		static readonly List<(double due, Object target)> doomed = new();

		public static int FrameCount { get; private set; }
		public static bool QuitRequested { get; internal set; }
		public static event Action Updating;
		public static event Action Resetting;
		public static event Action<string> Logged;

		internal static void Log(string line) => Logged?.Invoke(line);
		internal static void DestroyLater(Object target, float delay) => doomed.Add((now + delay, target));

		public static void Step()
		{
			FrameCount++;
			now += FrameDuration;
			Time.deltaTime = FrameDuration;
			Input.BeginFrame();
			foreach (var entry in doomed.Where(d => d.due <= now + 1e-6).ToArray())
			{
				doomed.Remove(entry);
				Object.Destroy(entry.target);
			}
			foreach (var c in starting.ToArray())
			{
				if (c.destroyed || c.dying)
				{
					starting.Remove(c);
				}
				else if (c.isOn)
				{
					starting.Remove(c);
					c.started = true;
					Messages.Send(c, "Start");
				}
			}
			foreach (var c in GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components).ToArray())
			{
				if (c is MonoBehaviour && c.started && c.isOn)
				{
					Messages.Send(c, "Update");
				}
			}
			Updating?.Invoke();
			Coroutine.Resume(false);
			Coroutine.Resume(true);
		}

		/// <summary>
		/// The host builds the scene's objects again when a scene is loaded.
		/// </summary>
		public static event Action SceneLoading;

		/// <summary>
		/// A scene load: every root object goes but those kept by DontDestroyOnLoad, then the host
		/// builds the scene.
		/// </summary>
		internal static void LoadScene()
		{
			foreach (var go in GameObject.all.Where(g => g.transform.parent == null && !g.keptOnLoad).ToArray())
			{
				Object.Destroy(go);
			}
			SceneLoading?.Invoke();
		}

		public static void Reset()
		{
			foreach (var go in GameObject.all.Where(g => g.transform.parent == null).ToArray())
			{
				Object.Destroy(go);
			}
			GameObject.all.Clear();
			Coroutine.all.Clear();
			starting.Clear();
			doomed.Clear();
			now = 0;
			FrameCount = 0;
			Time.deltaTime = 0f;
			Resources.Clear();
			PlayerPrefs.Unload();
			EventSystem.current = null;
			QuitRequested = false;
			Resetting?.Invoke();
		}
	}

	public static class Time
	{
		public static float deltaTime { get; internal set; }
	}

	public static class Debug
	{
		/// <summary>
		/// Log lines reach only Host.Logged subscribers and are dropped when there are none, unlike
		/// Unity, which also writes them to its console and log file.
		/// </summary>
		public static void Log(object message) => Host.Log(message?.ToString());
		public static void LogWarning(object message) => Host.Log("Warning: " + message);
		public static void LogError(object message) => Host.Log("Error: " + message);
		public static void LogError(object message, Object context) => LogError($"{message} ({context?.name})");
		public static void LogException(Exception exception) => LogError(exception);
	}

	public enum RuntimePlatform
	{
		WindowsPlayer,
		IPhonePlayer,
		Android,
	}

	public enum SystemLanguage
	{
		Chinese, Danish, English, French, Hungarian, Italian, Japanese, Korean, Polish, Portuguese,
		Russian, SerboCroatian, Spanish, Swedish, ChineseSimplified, ChineseTraditional,
	}

	public static class Application
	{
		public static string dataPath { get; set; } = AppContext.BaseDirectory;
		public static string streamingAssetsPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
		public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "unity-stand-in");
		/// <summary>
		/// Always WindowsPlayer in this stub, unlike Unity, which reports the platform actually
		/// running.
		/// </summary>
		public static RuntimePlatform platform => RuntimePlatform.WindowsPlayer;
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		public static int targetFrameRate { get; set; } = -1;

		public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);

		/// <summary>
		/// This only sends OnApplicationQuit to components and sets QuitRequested, so the host can
		/// keep stepping, unlike Unity, where Quit ends the player.
		/// </summary>
		public static void Quit()
		{
			foreach (var c in GameObject.all.SelectMany(g => g.components).ToArray())
			{
				Messages.Send(c, "OnApplicationQuit");
			}
			Host.QuitRequested = true;
		}
	}

	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds) => this.seconds = seconds;
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : YieldInstruction
	{
		public abstract bool keepWaiting { get; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal static readonly List<Coroutine> all = new();
		internal readonly MonoBehaviour owner;
		readonly Stack<IEnumerator> stack = new();
		object waitingFor;
		int yieldFrame;
		double resumeAt;
		bool done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			stack.Push(routine);
			all.Add(this);
			Run();
		}

		internal void Stop()
		{
			done = true;
			all.Remove(this);
		}

		// Runs to the next yield; a yielded IEnumerator runs nested, at once.
		void Run()
		{
			while (!done)
			{
				var top = stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Stop();
					return;
				}
				if (done)
				{
					return;
				}
				if (!more)
				{
					stack.Pop();
					if (stack.Count == 0)
					{
						Stop();
						foreach (var waiting in all.Where(c => c.waitingFor == this).ToArray())
						{
							waiting.Run();
						}
						return;
					}
					continue;
				}
				waitingFor = top.Current;
				if (waitingFor is IEnumerator nested)
				{
					stack.Push(nested);
					continue;
				}
				yieldFrame = Host.FrameCount;
				if (waitingFor is WaitForSeconds wait)
				{
					resumeAt = Host.now + wait.seconds;
				}
				return;
			}
		}

		bool Ready => Host.FrameCount > yieldFrame && waitingFor switch
		{
			WaitForSeconds => Host.now >= resumeAt - 1e-6,
			Coroutine other => other.done,
			CustomYieldInstruction custom => !custom.keepWaiting,
			_ => true,
		};

		internal static void Resume(bool endOfFrame)
		{
			foreach (var c in all.ToArray())
			{
				if (!c.done && (c.waitingFor is WaitForEndOfFrame) == endOfFrame && (endOfFrame || c.Ready))
				{
					c.Run();
				}
			}
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		/// <summary>
		/// The build index is ignored and the load happens during this call, unlike Unity, which
		/// loads the scene at that index on the next frame.
		/// </summary>
		public static void LoadScene(int sceneBuildIndex) => Host.LoadScene();
	}
}
