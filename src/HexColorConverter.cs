using UnityEngine;

namespace util
{
	/// <summary>
	/// Colours as the hex digits that follow '#' in a rich text colour tag.
	/// </summary>
	public class HexColorConverter
	{
		/// <summary>
		/// RRGGBB, e.g. red gives "FF0000".
		/// </summary>
		public static string ColorToHex(Color32 color)
		{
			return color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2");
		}
	}
}
