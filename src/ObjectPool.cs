/*
 * Reuses instantiated prefabs, keyed by Resources path. Spawn returns the first free pooled object
 * for a path, reactivated; if none is free, it loads and instantiates a new one, marked in use.
 * Despawn hides an object, reparents it under the pool and marks its entry free.
 * LoadGraveyardLibrary uses this pair to replace the graveyard library with the one for the
 * player's unit style.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpawnableObject
{
	public GameObject gameObject;
	public bool inUse;

	public SpawnableObject ()
	{
		
	}
}

public class ResourcePool : Singleton<ResourcePool>
{
	private Dictionary<string, List<SpawnableObject>> pool;
	public GraveyardUnitLibrary graveyardUnitLibrary;


	/*
		Spawn spawns a gameObject from disk ( if path wasn't spawned yet )
		or reuses a existing object and returns it.
	*/
	public GameObject Spawn (string path)
	{
		List<SpawnableObject> spawnList = null;

		// The dictionary is created lazily, so Spawn works without any setup call.
		if ( pool == null )
			pool = new Dictionary<string, List<SpawnableObject>>();

		if ( !pool.ContainsKey(path) )
		{
			pool.Add(path, new List<SpawnableObject>());
			// The first request for a path always instantiates, and its list starts with that
			// single in-use entry.
			return CreateNewSpawnObject(path, pool[path]);
		}

		spawnList = pool[path];

		for ( int i = 0; i < spawnList.Count; i++ )
		{
			if ( !spawnList[i].inUse )
			{
				spawnList[i].inUse = true;
				spawnList[i].gameObject.SetActive(true);
				return spawnList[i].gameObject;
			}
		}
		
		return CreateNewSpawnObject(path, spawnList);
	}

	/*
		Despawn a spawned object, in reality this method just sets the object to unused and hides it.
	*/
	public void Despawn (GameObject gameObject)
	{
		gameObject.SetActive(false);
		// An object found in no list is still hidden and reparented, but stays untracked.
		gameObject.transform.parent = transform;
		
		if ( pool == null )
			return;

		foreach ( KeyValuePair<string, List<SpawnableObject>> pair in pool )
		{
			List<SpawnableObject> spawnList = pair.Value;

			for ( int i = 0; i < spawnList.Count; i++ )
			{
				// The search walks every path's list and frees the first entry holding this
				// object.
				if ( spawnList[i].gameObject == gameObject )
				{
					spawnList[i].inUse = false;
					return;
				}
			}
		}
	}

	private GameObject CreateNewSpawnObject (string path, List<SpawnableObject> spawnList)
	{
		SpawnableObject spawn = new SpawnableObject();
		spawn.inUse = true;
		spawn.gameObject = Load(path);
		spawnList.Add(spawn);

		return spawn.gameObject;
	}


	public GameObject Load (string path)
	{
		GameObject prefab = Resources.Load(path) as GameObject;
		return GameObject.Instantiate(prefab) as GameObject;
	}

	public void LoadGraveyardLibrary ()
	{
		// Returns only outside the tutorial when no profile is loaded; inside the tutorial, a
		// missing profile falls back to a fixed style folder.
		if ( !GameModel.Instance.IsTutorial && MultiplayerManager.Profiles.UserProfileData == null)
			return;

		string unitPath = "Units/";
		
		if ( MultiplayerManager.Profiles.UserProfileData == null )
			unitPath += "229/";
		else
			unitPath += MultiplayerManager.Profiles.UserProfileData.unitStyleId + "/";
		
		// The old library is freed before the new Spawn, so a request for the same style path gets
		// the same object back.
		if ( graveyardUnitLibrary != null )
			Despawn( graveyardUnitLibrary.gameObject );

		GameObject gObj = Spawn(unitPath+"GraveyardUnitLibrary");
		gObj.transform.parent = transform;
		graveyardUnitLibrary = gObj.GetComponent<GraveyardUnitLibrary>();
	}
}
