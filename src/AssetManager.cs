/*
 * Holds a registry, filled in the inspector, that maps names or enum types to prefabs, sprites,
 * textures and materials. Each kind of asset has its own serialized list. Every lookup scans its
 * list in order and returns the first match or null, so a duplicate key hides the entries after
 * it. Awake instantiates once the game objects and star prefabs flagged with cache;
 * CacheGameObject and CacheStar do the same on demand.
 */
using UnityEngine;
using System.Collections.Generic;

public class AssetManager : MonoBehaviour {
	
	/// <summary>
	/// Entry keyed by name; when cache is set, Awake instantiates it once at startup.
	/// </summary>
	[System.Serializable]
	public class GameObjectAsset {
		public string name;
		public GameObject obj;
		public bool cache;
	}
	
	[System.Serializable]
	public class SpriteAsset {
		public string name;
		public Sprite obj;
	}
	
	[System.Serializable]
	public class Texture2DAsset {
		public string name;
		public Texture2D obj;
	}
	
	[System.Serializable]
	public class MaterialAsset {
		public string name;
		public Material obj;
	}
	
	/// <summary>
	/// Star prefab keyed by StarType; cache works as on GameObjectAsset.
	/// </summary>
	[System.Serializable]
	public class StarAsset {
		public StarType type;
		public GameObject obj;
		public bool cache;
	}
	
	[System.Serializable]
	public class ObstacleAsset {
		public ObstacleType type;
		public GameObject obj;
	}
	
	[System.Serializable]
	public class BonusAsset {
		public BonusType type;
		public GameObject obj;
	}
	
	[System.Serializable]
	public class BossAsset {
		public BossType type;
		public GameObject obj;
	}
	
	[SerializeField]
	private List<GameObjectAsset> gameObjects;
	
	[SerializeField]
	private List<SpriteAsset> sprites;
	
	[SerializeField]
	private List<Texture2DAsset> textures;
	
	[SerializeField]
	private List<MaterialAsset> materials;
	
	[SerializeField]
	private List<StarAsset> stars;
	
	[SerializeField]
	private List<ObstacleAsset> obstacles;
	
	[SerializeField]
	private List<BonusAsset> bonuses;
	
	[SerializeField]
	private List<BossAsset> bosses;
	
	///////
	
	void Awake () {
		foreach (GameObjectAsset asset in gameObjects) {
			if (asset.cache) {
				CacheGameObject(asset.obj);
			}
		}
		
		foreach (StarAsset star in stars) {
			if (star.cache) {
				CacheGameObject(star.obj);
			}
		}
	}
	
	public GameObject GetGameObject(string name) {
		return FindGameObject(name);
	}
	
	/// <summary>
	/// Exact, case-sensitive name match; returns null when no entry matches.
	/// </summary>
	GameObject FindGameObject(string name) {
		foreach (GameObjectAsset asset in gameObjects) {
			if (asset.name == name) {
				return asset.obj;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Logs an error instead of throwing when the name is not registered.
	/// </summary>
	public void CacheGameObject(string name) {
		GameObject gameObject = FindGameObject(name);
		if (gameObject != null) {
			CacheGameObject(gameObject);
		}
		else {
			Debug.LogError("Cache: Object not found - " + name);
		}
	}
	
	/// <summary>
	/// Instantiates one copy of the prefab and destroys it at once. Unity carries out Destroy at
	/// the end of the frame, so the copy does not stay in the scene.
	/// </summary>
	void CacheGameObject(GameObject gameObject) {
		GameObject go = Instantiate(gameObject);
		Destroy(go);
	}
	
	public Sprite GetSprite(string name) {
		foreach (SpriteAsset asset in sprites) {
			if (asset.name == name) {
				return asset.obj;
			}
		}
		return null;
	}
	
	public Texture2D GetTexture2D(string name) {
		foreach (Texture2DAsset asset in textures) {
			if (asset.name == name) {
				return asset.obj;
			}
		}
		return null;
	}
	
	public Material GetMaterial(string name) {
		foreach (MaterialAsset asset in materials) {
			if (asset.name == name) {
				return asset.obj;
			}
		}
		return null;
	}
	
	public GameObject GetStarPrefab(StarType type) {
		return FindStar(type);
	}
	
	GameObject FindStar(StarType type) {
		foreach (StarAsset star in stars) {
			if (star.type == type) {
				return star.obj;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Same as CacheGameObject(string), but looks the prefab up in the star list by type.
	/// </summary>
	public void CacheStar(StarType type) {
		GameObject gameObject = FindStar(type);
		if (gameObject != null) {
			CacheGameObject(gameObject);
		}
		else {
			Debug.LogError("Cache: Object not found - " + type);
		}
	}
	
	public GameObject GetObstaclePrefab(ObstacleType type) {
		foreach (ObstacleAsset asset in obstacles) {
			if (asset.type == type) {
				return asset.obj;
			}
		}
		return null;
	}
	
	public GameObject GetBonusPrefab(BonusType type) {
		foreach (BonusAsset bonus in bonuses) {
			if (bonus.type == type) {
				return bonus.obj;
			}
		}
		return null;
	}
	
	public GameObject GetBossPrefab(BossType type) {
		foreach (BossAsset boss in bosses) {
			if (boss.type == type) {
				return boss.obj;
			}
		}
		return null;
	}
}
