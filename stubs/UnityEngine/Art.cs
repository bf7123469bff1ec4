// Stand-in for the game engine (UnityEngine): art assets. Nothing is drawn, so every asset is a blank
// placeholder that keeps only its name and size.
namespace UnityEngine
{
	public class Texture : Object
	{
		public int width { get; protected set; } = 1;
		public int height { get; protected set; } = 1;
	}

	public class Texture2D : Texture
	{
		public Texture2D() { }
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; } = new Texture2D(1, 1);
		public Rect rect { get { return new Rect(0, 0, texture.width, texture.height); } }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return new Sprite { texture = texture, name = texture == null ? "" : texture.name };
		}
	}

	public class AudioClip : Object { }
}
