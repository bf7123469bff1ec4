/// <summary>
/// How the app earns: free with ads, or FreeFull, the full game free and without ads (the shop
/// then offers no remove-ads items).
/// </summary>
public enum BusinessModelType
{
	FreeWithAds,
	FreeFull
}
