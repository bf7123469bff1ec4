/*
 * Generic persistent singleton: the first instance survives scene loads and runs SingletonAwake
 * once, while later copies destroy their GameObject.
 */
using UnityEngine;

public class CommunicatorSingleton<T> : MonoBehaviour where T: MonoBehaviour {
	
	/*
	 * Singleton
	 */
	
	private static T instance;
	
	public static T Instance
	{
    	get { return CommunicatorSingleton<T>.instance; }
	}

	public static bool HasInstance()
	{
		if( instance == null)
			return false;
		return true;
	}

	
	public virtual void Awake()
	{
		// Uses Unity's object truth test, so an instance that has already been destroyed counts as
		// missing.
		if (!CommunicatorSingleton<T>.instance) {
			
			instance = this as T;
			DontDestroyOnLoad(gameObject);
			SingletonAwake();
		} else {
			// The whole GameObject is removed, not only this component, along with any other
			// components on it.
			Destroy(transform.gameObject);
			return;
		}
	}
	
	public virtual void SingletonAwake()
	{
		
	}

}
