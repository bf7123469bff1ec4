/// <summary>
/// The server environment the build talks to; Request.ApiUrl switches on it, DEV being its default.
/// </summary>
public enum PublishProfiles
{
	DEV,
	ACCEPT,
	LIVE
}
