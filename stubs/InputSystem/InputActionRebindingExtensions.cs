// Stand-in for the Unity Input System's interactive rebinding: completes on the host's next press that passes its filters.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
	public static class InputActionRebindingExtensions
	{
		public static RebindingOperation PerformInteractiveRebinding(this InputAction action) => new RebindingOperation(action);

		public class RebindingOperation : IDisposable
		{
			readonly InputAction action;
			readonly List<string> excluded = new();
			string requiredPath;
			bool addingNewBinding;
			Action<RebindingOperation, string> onApply;

			internal RebindingOperation(InputAction action) => this.action = action;

			public RebindingOperation WithRebindAddingNewBinding()
			{
				addingNewBinding = true;
				return this;
			}

			/// <summary>Only controls whose path starts with <paramref name="path"/> are accepted.</summary>
			public RebindingOperation WithControlsHavingToMatchPath(string path)
			{
				requiredPath = path;
				return this;
			}

			/// <summary>Controls whose path starts with <paramref name="path"/> are refused.</summary>
			public RebindingOperation WithControlsExcluding(string path)
			{
				excluded.Add(path);
				return this;
			}

			/// <summary>Replaces the default apply step (a new binding, or an override of the first).</summary>
			public RebindingOperation OnApplyBinding(Action<RebindingOperation, string> callback)
			{
				onApply = callback;
				return this;
			}

			public RebindingOperation Start()
			{
				if (!InputSystem.pendingRebinds.Contains(this)) InputSystem.pendingRebinds.Add(this);
				return this;
			}

			public void Cancel() => InputSystem.pendingRebinds.Remove(this);

			public void Dispose() => Cancel();

			internal bool Accepts(string path)
			{
				if (requiredPath != null && !path.StartsWith(requiredPath, StringComparison.OrdinalIgnoreCase)) return false;
				return !excluded.Exists(pattern => path.StartsWith(pattern, StringComparison.OrdinalIgnoreCase));
			}

			internal void Complete(string path)
			{
				Cancel();
				if (onApply != null) onApply(this, path);
				else if (addingNewBinding) action.AddBinding(path);
				else action.ApplyBindingOverride(path);
			}
		}
	}
}
