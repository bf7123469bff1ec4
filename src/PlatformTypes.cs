/// <summary>
/// The store platform the app runs on; purchases and sign-in switch on it.
/// </summary>
public enum PlatformTypes
{
	GOOGLE_PLAY,
	IOS
}
