// Stand-in for the game engine (UnityEngine.UI and its CanvasGroup): the UI widgets. Nothing is drawn;
// each widget keeps its state and raises its events as the engine's does when the console screen presses
// or types into it. A widget is interactable only where no parent CanvasGroup turns that off.
using System.Text.RegularExpressions;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public sealed class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
		public bool ignoreParentGroups { get; set; }
	}
}

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		public virtual Color color { get; set; } = Color.white;
		public RectTransform rectTransform { get { return (RectTransform)transform; } }
	}

	public class Text : Graphic
	{
		const float LineHeight = 16f, CharWidth = 7f;

		public virtual string text { get; set; } = "";

		/// <summary>The height the text needs in the default font: its lines, without rich-text tags, wrapped at the widget's width.</summary>
		public float preferredHeight
		{
			get
			{
				float width = Mathf.Max(rectTransform.rect.width, CharWidth);
				int lines = 0;
				foreach (string line in Regex.Replace(text ?? "", "<[^>]*>", "").Split('\n')) lines += Mathf.Max(1, Mathf.CeilToInt(line.Length * CharWidth / width));
				return lines * LineHeight;
			}
		}
	}

	public class Image : Graphic
	{
		public Sprite sprite { get; set; }
		public float fillAmount { get; set; } = 1f;

		public void SetNativeSize() { if (sprite != null) rectTransform.sizeDelta = sprite.rect.size; }
	}

	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
	{
		Graphic _targetGraphic;

		public bool interactable { get; set; } = true;
		/// <summary>The graphic on the same object, unless set, as the engine sets it when the widget is added.</summary>
		public Graphic targetGraphic { get { return _targetGraphic != null ? _targetGraphic : GetComponent<Graphic>(); } set { _targetGraphic = value; } }

		/// <summary>Interactable, and no parent CanvasGroup (up to one that ignores its parents) turns that off.</summary>
		public bool IsInteractable()
		{
			if (!interactable) return false;
			for (Transform t = transform; t != null; t = t.parent)
			{
				CanvasGroup g = t.GetComponent<CanvasGroup>();
				if (g == null || !g.enabled) continue;
				if (!g.interactable) return false;
				if (g.ignoreParentGroups) break;
			}
			return true;
		}

		public virtual void Select()
		{
			if (EventSystem.current != null && !EventSystem.current.alreadySelecting) EventSystem.current.SetSelectedGameObject(gameObject);
		}

		public virtual void OnPointerDown(PointerEventData eventData) { if (IsInteractable()) Select(); }
		public virtual void OnPointerUp(PointerEventData eventData) { }
	}

	public class Button : Selectable, IPointerClickHandler
	{
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (IsActive() && IsInteractable()) onClick.Invoke();
		}
	}

	public class Toggle : Selectable, IPointerClickHandler
	{
		public class ToggleEvent : UnityEvent<bool> { }

		bool _isOn = true;

		public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

		public bool isOn
		{
			get { return _isOn; }
			set
			{
				if (_isOn == value) return;
				_isOn = value;
				onValueChanged.Invoke(value);
			}
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (IsActive() && IsInteractable()) isOn = !isOn;
		}
	}

	public class Slider : Selectable
	{
		public class SliderEvent : UnityEvent<float> { }

		float _value;

		public SliderEvent onValueChanged { get; set; } = new SliderEvent();
		public float minValue { get; set; } = 0f;
		public float maxValue { get; set; } = 1f;

		public float value
		{
			get { return _value; }
			set
			{
				float v = Mathf.Clamp(value, minValue, maxValue);
				if (_value == v) return;
				_value = v;
				onValueChanged.Invoke(v);
			}
		}
	}

	public class InputField : Selectable, IPointerClickHandler
	{
		public class SubmitEvent : UnityEvent<string> { }
		public class OnChangeEvent : UnityEvent<string> { }

		string _text = "";

		public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
		public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
		public bool isFocused { get; private set; }

		public string text
		{
			get { return _text; }
			set
			{
				string v = value ?? "";
				if (_text == v) return;
				_text = v;
				onValueChanged.Invoke(v);
			}
		}

		public void ActivateInputField() { if (IsActive() && IsInteractable()) isFocused = true; }

		public virtual void OnPointerClick(PointerEventData eventData) { ActivateInputField(); }

		/// <summary>The player typed the text and left the field: its text, then the end of the edit.</summary>
		internal void Type(string value)
		{
			ActivateInputField();
			text = value;
			isFocused = false;
			onEndEdit.Invoke(_text);
		}
	}

	public class ScrollRect : UIBehaviour
	{
		public RectTransform content { get; set; }
		public float verticalNormalizedPosition { get; set; } = 1f;

		public void StopMovement() { }
	}
}
