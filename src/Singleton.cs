using UnityEngine;

/// <summary>
/// Shared base that keeps one instance of T across scene loads and destroys later duplicates.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T _instance;
	
	public virtual void Awake()
	{
		if(Instance == null)
		{
			_instance = this as T;
			
			DontDestroyOnLoad(gameObject);
			
			// set instance vars
			SingletonAwake();
		}
		else
		{
			// destroy object if it is not the first one that was inited
			Destroy(transform.gameObject);
			return;
		}
	}
	
	/// <summary>
	/// Override point for setup that must run only on the surviving instance.
	/// </summary>
	public virtual void SingletonAwake ()
	{
		
	}
	
	public static T Instance
	{
		get{ return _instance; }
	}
	
	public static bool HasInstance()
	{
		if(_instance == null)
		{
			return false;
		}
		
		return true;
	}
}
