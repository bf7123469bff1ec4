// Stand-in for the game engine (UnityEngine.Analytics). The game names the namespace and calls nothing in
// it (its analytics go through ApiManager's stand-in), so it holds only the class the engine has there.
namespace UnityEngine.Analytics
{
	public static class Analytics { }
}
