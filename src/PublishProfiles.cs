/// <summary>
/// The server environment the build talks to; Request.ApiUrl switches on it, DEV being its default.
/// LOCAL, GameModel's profile, is this machine: the server stand-in at the address GAMESERVER_URL names.
/// </summary>
public enum PublishProfiles
{
	DEV,
	ACCEPT,
	LIVE,
	LOCAL
}
