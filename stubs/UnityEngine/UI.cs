// Stand-in for the Unity engine's UI, event system and events (UnityEngine.UI, UnityEngine.EventSystems, UnityEngine.Events), written for this project's calls.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	[Serializable]
	public class UnityEvent
	{
		[NonSerialized] readonly List<UnityAction> calls = new();

		public void AddListener(UnityAction call) => calls.Add(call);

		public void Invoke()
		{
			foreach (var call in calls.ToArray())
			{
				call();
			}
		}
	}

	// No caller listens to one of these in code, so invoking it has nothing to call.
	[Serializable]
	public class UnityEvent<T0>
	{
		/// <summary>
		/// Unity's UnityEvent&lt;T0&gt; calls its listeners with arg0; this one has no AddListener
		/// and drops the argument, so a Slider change reaches no one.
		/// </summary>
		public void Invoke(T0 arg0)
		{
		}
	}
}

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler
	{
	}

	public interface IPointerClickHandler : IEventSystemHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}

	public interface IPointerEnterHandler : IEventSystemHandler
	{
		void OnPointerEnter(PointerEventData eventData);
	}

	public interface IPointerExitHandler : IEventSystemHandler
	{
		void OnPointerExit(PointerEventData eventData);
	}

	public interface IPointerDownHandler : IEventSystemHandler
	{
		void OnPointerDown(PointerEventData eventData);
	}

	public interface IPointerUpHandler : IEventSystemHandler
	{
		void OnPointerUp(PointerEventData eventData);
	}

	public interface ISelectHandler : IEventSystemHandler
	{
		void OnSelect(BaseEventData eventData);
	}

	public interface IDeselectHandler : IEventSystemHandler
	{
		void OnDeselect(BaseEventData eventData);
	}

	public interface ISubmitHandler : IEventSystemHandler
	{
		void OnSubmit(BaseEventData eventData);
	}

	public class BaseEventData
	{
		/// <summary>
		/// The event system passed in is dropped here, while Unity's BaseEventData keeps it.
		/// </summary>
		public BaseEventData(EventSystem eventSystem)
		{
		}
	}

	public class PointerEventData : BaseEventData
	{
		/// <summary>
		/// Only two buttons exist here; Unity's enum also has Middle = 2.
		/// </summary>
		public enum InputButton
		{
			Left = 0,
			Right = 1,
		}

		public PointerEventData(EventSystem eventSystem) : base(eventSystem)
		{
		}

		public InputButton button { get; set; }
	}

	public class EventSystem : MonoBehaviour
	{
		static EventSystem currentSystem;
		GameObject selected;

		// A scene's event system; one is made on first use when the host has set none.
		public static EventSystem current
		{
			// Unity's getter never creates an event system and gives null when none is active;
			// this one builds a new object instead.
			get => currentSystem ? currentSystem : currentSystem = new GameObject("EventSystem").AddComponent<EventSystem>();
			set => currentSystem = value;
		}

		public GameObject currentSelectedGameObject => selected ? selected : null;

		public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

		// The old selection hears that it is left, then the new one that it is chosen.
		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
		{
			if (selected == this.selected)
			{
				return;
			}
			Execute<IDeselectHandler>(this.selected, h => h.OnDeselect(pointer));
			this.selected = selected;
			Execute<ISelectHandler>(selected, h => h.OnSelect(pointer));
		}

		static void Execute<T>(GameObject target, Action<T> call)
		{
			if (target == null)
			{
				return;
			}
			foreach (var c in target.GetComponents<Component>())
			{
				if (c is T handler && (c is not Behaviour b || b.isActiveAndEnabled))
				{
					try
					{
						call(handler);
					}
					catch (Exception e)
					{
						Debug.LogException(e);
					}
				}
			}
		}
	}
}

namespace UnityEngine.UI
{
	public abstract class Graphic : MonoBehaviour
	{
		Color tint = Color.white;

		public virtual Color color { get => tint; set => tint = value; }
		public bool raycastTarget { get; set; } = true;
	}

	public class Image : Graphic
	{
		public Sprite sprite { get; set; }
	}

	public class Selectable : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, ISelectHandler, IDeselectHandler
	{
		[SerializeField] Graphic graphic;
		[SerializeField] bool usable = true;

		// Falls back to the object's own graphic, as the editor assigns it when the component is added.
		public Graphic targetGraphic
		{
			get => graphic ? graphic : graphic = GetComponent<Graphic>();
			set => graphic = value;
		}

		public bool interactable { get => usable; set => usable = value; }

		public virtual bool IsInteractable()
		{
			for (var t = transform; t != null; t = t.parent)
			{
				foreach (var group in t.GetComponents<CanvasGroup>())
				{
					if (group.enabled && !group.interactable)
					{
						return false;
					}
					if (group.enabled && group.ignoreParentGroups)
					{
						return usable;
					}
				}
			}
			return usable;
		}

		// The engine's versions only change the look (colour tints, sprites), which is not drawn here.
		protected virtual void Awake()
		{
		}

		protected virtual void OnDisable()
		{
		}

		public virtual void OnPointerEnter(PointerEventData eventData)
		{
		}

		public virtual void OnPointerExit(PointerEventData eventData)
		{
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
		}

		public virtual void OnPointerUp(PointerEventData eventData)
		{
		}

		public virtual void OnSelect(BaseEventData eventData)
		{
		}

		public virtual void OnDeselect(BaseEventData eventData)
		{
		}
	}

	public class Button : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[SerializeField] UnityEvent clicked = new();

		public UnityEvent onClick { get => clicked; set => clicked = value; }

		void Press()
		{
			if (isActiveAndEnabled && IsInteractable())
			{
				clicked.Invoke();
			}
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			// A null event counts as a left click here, while Unity's Button reads
			// eventData.button and would throw.
			if (eventData == null || eventData.button == PointerEventData.InputButton.Left)
			{
				Press();
			}
		}

		public virtual void OnSubmit(BaseEventData eventData) => Press();
	}

	public class Slider : Selectable
	{
		[SerializeField] float current;

		/// <summary>
		/// Setting minValue or maxValue does not re-clamp the current value here, unlike Unity's
		/// Slider, which does.
		/// </summary>
		public float minValue { get; set; }
		public float maxValue { get; set; } = 1f;
		public UnityEvent<float> onValueChanged { get; set; } = new();

		public float value
		{
			get => current;
			set
			{
				var clamped = Mathf.Clamp(value, minValue, maxValue);
				if (clamped != current)
				{
					current = clamped;
					onValueChanged.Invoke(clamped);
				}
			}
		}
	}

	public class CanvasScaler : MonoBehaviour
	{
		public Vector2 referenceResolution { get; set; } = new(800f, 600f);
	}

	public abstract class LayoutGroup : MonoBehaviour
	{
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		public float spacing { get; set; }
	}

	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
	}

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
	}

	// Nothing is laid out here, so a rebuild request has nothing to do.
	public static class LayoutRebuilder
	{
		public static void MarkLayoutForRebuild(RectTransform rect)
		{
		}
	}

	public class GraphicRaycaster : MonoBehaviour
	{
	}
}
