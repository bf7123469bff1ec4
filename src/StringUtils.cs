namespace util
{
	public class StringUtils
	{
		/// <summary>
		/// Whole seconds as mm:ss, e.g. 125 gives "02:05"; minutes are not capped.
		/// </summary>
		public static string timeString(int length)
		{
			return (length / 60).ToString("00") + ":" + (length % 60).ToString("00");
		}
	}
}
