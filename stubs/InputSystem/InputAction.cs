// Stand-in for the Unity Input System's actions (UnityEngine.InputSystem): the host presses controls by path, enabled actions bound to that path perform.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
	public struct InputBinding
	{
		public string path;
		public string overridePath;

		/// <summary>The override when one is set, else the default path.</summary>
		public string effectivePath => string.IsNullOrEmpty(overridePath) ? path : overridePath;
	}

	public class InputAction : IDisposable
	{
		readonly List<InputBinding> bindingList = new();
		object lastValue;

		public InputAction(string name = null, string binding = null)
		{
			this.name = name;
			if (binding != null)
			{
				bindingList.Add(new InputBinding { path = binding });
			}
		}

		public string name { get; }
		public Guid id { get; } = Guid.NewGuid();
		public IReadOnlyList<InputBinding> bindings => bindingList;
		public bool enabled { get; private set; }

		public event Action<CallbackContext> performed;

		public void Enable()
		{
			if (enabled) return;
			enabled = true;
			InputSystem.enabledActions.Add(this);
		}

		public void Disable()
		{
			enabled = false;
			InputSystem.enabledActions.Remove(this);
		}

		public void Dispose()
		{
			Disable();
			performed = null;
		}

		/// <summary>The value of the last press that performed this action.</summary>
		public T ReadValue<T>() => lastValue is T value ? value : default;

		public void ApplyBindingOverride(string overridePath)
		{
			var binding = bindingList[0];
			binding.overridePath = overridePath;
			bindingList[0] = binding;
		}

		public void RemoveAllBindingOverrides()
		{
			for (int i = 0; i < bindingList.Count; i++)
			{
				bindingList[i] = new InputBinding { path = bindingList[i].path };
			}
		}

		internal void AddBinding(string path) => bindingList.Add(new InputBinding { path = path });

		internal bool IsBoundTo(string controlPath)
		{
			foreach (var binding in bindingList)
			{
				if (string.Equals(binding.effectivePath, controlPath, StringComparison.OrdinalIgnoreCase)) return true;
			}
			return false;
		}

		internal void Perform(object value)
		{
			lastValue = value;
			performed?.Invoke(new CallbackContext(value));
		}

		public readonly struct CallbackContext
		{
			readonly object value;

			internal CallbackContext(object value) => this.value = value;

			public T ReadValue<T>() => value is T typed ? typed : default;
		}
	}

	public class InputActionReference
	{
		public InputAction action { get; set; }
	}

	public static partial class InputSystem
	{
		internal static readonly List<InputAction> enabledActions = new();
		internal static readonly List<InputActionRebindingExtensions.RebindingOperation> pendingRebinds = new();

		static InputSystem()
		{
			Host.Resetting += () =>
			{
				foreach (var action in enabledActions.ToArray()) action.Disable();
				pendingRebinds.Clear();
			};
		}

		/// <summary>
		/// The device's part: a press of the control at <paramref name="controlPath"/> (such as
		/// "&lt;Keyboard&gt;/space"), carrying <paramref name="value"/>. It completes the first
		/// pending interactive rebinding that accepts the path; otherwise every enabled action
		/// bound to the path performs.
		/// </summary>
		public static void Press(string controlPath, object value = null)
		{
			foreach (var rebind in pendingRebinds.ToArray())
			{
				if (rebind.Accepts(controlPath))
				{
					rebind.Complete(controlPath);
					return;
				}
			}
			foreach (var action in enabledActions.ToArray())
			{
				if (action.enabled && action.IsBoundTo(controlPath)) action.Perform(value);
			}
		}
	}
}
