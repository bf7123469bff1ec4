// Stand-in for the game engine (UnityEngine): the camera, 2D colliders and renderers. Nothing is drawn;
// the orthographic camera maps screen points to the world and back, and the 2D physics finds the
// colliders at a point or along a ray, the front-most (lowest z) first.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		/// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
		public static Camera main
		{
			get
			{
				return GameObject.FindGameObjectsWithTag("MainCamera").Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);
			}
		}

		public bool orthographic { get; set; } = true;
		/// <summary>Half the height of the view, in world units.</summary>
		public float orthographicSize { get; set; } = 5f;

		float UnitsPerPixel { get { return 2f * orthographicSize / Screen.height; } }

		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			return new Vector3(c.x + (p.x - Screen.width / 2f) * UnitsPerPixel, c.y + (p.y - Screen.height / 2f) * UnitsPerPixel, c.z + p.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			return new Vector3((p.x - c.x) / UnitsPerPixel + Screen.width / 2f, (p.y - c.y) / UnitsPerPixel + Screen.height / 2f, p.z - c.z);
		}
	}

	public abstract class Collider2D : Behaviour
	{
		/// <summary>The area the collider covers, in world units.</summary>
		internal abstract Rect worldRect { get; }

		/// <summary>Where a ray from origin along direction first meets the area (0 when it starts inside).</summary>
		internal bool Cast(Vector2 origin, Vector2 direction, out float distance)
		{
			Rect r = worldRect;
			float near = 0f, far = float.PositiveInfinity;
			float[] o = { origin.x, origin.y }, d = { direction.x, direction.y }, min = { r.xMin, r.yMin }, max = { r.xMax, r.yMax };
			for (int i = 0; i < 2; i++)
			{
				if (Mathf.Abs(d[i]) < 1e-6f)
				{
					if (o[i] < min[i] || o[i] > max[i]) { distance = 0; return false; }
					continue;
				}
				float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
				near = Mathf.Max(near, Mathf.Min(t1, t2));
				far = Mathf.Min(far, Mathf.Max(t1, t2));
			}
			distance = near;
			return near <= far;
		}
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = Vector2.one;
		public Vector2 offset { get; set; } = Vector2.zero;

		internal override Rect worldRect
		{
			get
			{
				Vector3 c = transform.TransformPoint(offset), s = transform.lossyScale;
				float w = Mathf.Abs(size.x * s.x), h = Mathf.Abs(size.y * s.y);
				return new Rect(c.x - w / 2, c.y - h / 2, w, h);
			}
		}
	}

	public struct RaycastHit2D
	{
		public Collider2D collider { get; internal set; }
		public Vector2 point { get; internal set; }
		public float distance { get; internal set; }
		public Transform transform { get { return collider == null ? null : collider.transform; } }

		public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
	}

	public static class Physics2D
	{
		/// <summary>The enabled colliders of active objects that the ray meets, nearest and then front-most first.</summary>
		static IEnumerable<RaycastHit2D> Hits(Vector2 origin, Vector2 direction)
		{
			List<RaycastHit2D> hits = new List<RaycastHit2D>();
			if (direction.magnitude > 0) direction = direction / direction.magnitude;
			foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
			{
				float distance;
				if (c.enabled && c.Cast(origin, direction, out distance))
				{
					hits.Add(new RaycastHit2D { collider = c, distance = distance, point = origin + direction * distance });
				}
			}
			return hits.OrderBy(h => h.distance).ThenBy(h => h.transform.position.z).ThenByDescending(h => h.collider.GetInstanceID());
		}

		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) { return Hits(origin, direction).FirstOrDefault(); }

		public static Collider2D OverlapPoint(Vector2 point) { return Hits(point, Vector2.zero).Select(h => h.collider).FirstOrDefault(); }
	}

	public class Renderer : Component
	{
		public bool enabled { get; set; } = true;
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}
}
