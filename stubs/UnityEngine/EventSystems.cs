// Stand-in for the game engine (UnityEngine.EventSystems): the UI's event system. A press from the
// console screen goes to its object as the engine's input module sends a pointer's press: pointer down,
// pointer up, then the click, each to the first enabled handler up the hierarchy.
using System;
using System.Linq;

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler { }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem) { }
	}

	public class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

		public Vector2 position { get; set; }
		public GameObject pointerPress { get; set; }
	}

	public class UIBehaviour : MonoBehaviour
	{
		public virtual bool IsActive() { return isActiveAndEnabled; }
	}

	public class EventSystem : UIBehaviour
	{
		int _pointerOverFrame = -1;

		/// <summary>The enabled event system of the scene (the scene's builder puts one in, as a scene with UI holds one).</summary>
		public static EventSystem current { get; set; }

		public GameObject currentSelectedGameObject { get; private set; }
		public bool alreadySelecting { get; private set; }

		void OnEnable() { if (current == null) current = this; }
		void OnDisable() { if (current == this) current = null; }

		public void SetSelectedGameObject(GameObject selected)
		{
			if (alreadySelecting)
			{
				Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
				return;
			}
			alreadySelecting = true;
			currentSelectedGameObject = selected;
			alreadySelecting = false;
		}

		/// <summary>Whether the mouse (pointer id -1) is over a UI object this frame: the frame after a press.</summary>
		public bool IsPointerOverGameObject() { return IsPointerOverGameObject(-1); }
		public bool IsPointerOverGameObject(int pointerId) { return pointerId == -1 && _pointerOverFrame == Time.frameCount; }

		/// <summary>A press and release on a UI object: pointer down, pointer up, and the click when both reach one object.</summary>
		internal void Press(GameObject target)
		{
			_pointerOverFrame = Time.frameCount + 1;
			PointerEventData data = new PointerEventData(this) { position = Input.mousePosition };
			GameObject press = Send<IPointerDownHandler>(Handler<IPointerDownHandler>(target), h => h.OnPointerDown(data));
			if (press == null) press = Handler<IPointerClickHandler>(target);
			data.pointerPress = press;
			if (press == null) return;
			Send<IPointerUpHandler>(press, h => h.OnPointerUp(data));
			if (Handler<IPointerClickHandler>(target) == press) Send<IPointerClickHandler>(press, h => h.OnPointerClick(data));
		}

		/// <summary>The first object from target up its parents with an enabled handler of T.</summary>
		static GameObject Handler<T>(GameObject target)
		{
			for (Transform t = target.transform; t != null; t = t.parent)
			{
				if (Handlers<T>(t.gameObject).Any()) return t.gameObject;
			}
			return null;
		}

		static System.Collections.Generic.IEnumerable<T> Handlers<T>(GameObject go)
		{
			return go.GetComponents<Component>().Where(c => c is T && (!(c is Behaviour) || ((Behaviour)c).isActiveAndEnabled)).Cast<T>();
		}

		static GameObject Send<T>(GameObject go, Action<T> call)
		{
			if (go == null) return null;
			foreach (T h in Handlers<T>(go).ToList())
			{
				try { call(h); } catch (Exception e) { Debug.LogException(e); }
			}
			return go;
		}
	}
}
