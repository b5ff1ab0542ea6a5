using UnityEngine;
using System.Collections;

/// <summary>
/// Represents a map piece.
/// </summary>
public class MapPiece : MonoBehaviour
{
	private GameObject container; 
	
	private string[] spritesToLoad;

	private GameObject prefab;

	// Index of sprite being loaded
	private int loadIndex;

	// Stored sprites
	private Sprite[] loadedSprites;
	
	// Darkness lights in this map
	private MapLight[] darknessLights;

	// Darkness particles in this map
	private ParticleSystem[] darknessParticles;

	// Whether this point has been initialized or not
	private bool _init;
	
	// Whether this point has been loaded or not
	private bool _isReady;
	
	// Whether this point is currently being loaded or not
	private bool _isLoading;

	// Whether should unload this point after loading complete or not
	private bool willUnload;

	public bool isReady { get { return _isReady; } }

	public bool isLoading { get { return _isLoading; } }

	public void Init(string bgSpritesToLoad, GameObject bgPrefab)
	{
		spritesToLoad = bgSpritesToLoad.Split(new char[] { ',' });
		prefab = bgPrefab;
		loadedSprites = new Sprite[bgSpritesToLoad.Length];
		_init = true;
	}

	public void Load(bool asyncLoad = true)
	{
		// Does nothing before Init, or while the piece is already shown or still streaming, so
		// each load starts only once.
		if (!_init || _isReady || _isLoading)
			return;

		_isLoading = true;
		willUnload = false;
		if (asyncLoad) // Async loading
        {
            loadIndex = 0;
            // Sprites load one at a time. Each finished request starts the next one through
            // LoadNextSprite, and loadIndex tracks how far it has got.
            StartCoroutine(LoadSprite(0));
        }
        else // Synchronous loading
        {
			// Builds the piece in the same call, so isLoading is false again by the time Load
			// returns.
			SetPiece();
        }
	}

	public void Unload(bool force = false)
	{
		// Unless forced, an idle piece that is neither shown nor loading has nothing to release.
		if (!force && !_isReady && !_isLoading)
			return;

		// A running load coroutine is not interrupted. The piece is only flagged here, and
		// LoadSprite force-unloads once its current request completes.
		if (force || !_isLoading) // Unload directly
		{
			Destroy(container);
			container = null;

			_isReady = false;
			_isLoading = false;

			OnUnload();
			for (int i = 0; i < loadedSprites.Length; ++i)
			{
				Sprite sprite = loadedSprites[i];
				if (sprite != null)
				{
					// Each sprite is released and its slot cleared, so a later Load starts from
					// empty slots. Null slots are skipped.
					Resources.UnloadAsset(sprite);
					loadedSprites[i] = null;
				}
			}
            willUnload = false;
		}
		else // Mark as unload
		{
			willUnload = true;
		}
	}
		
	/// <summary>
    /// Asynchronously loads the sprite at the given index.
    /// </summary>
    private IEnumerator LoadSprite(int index)
    {
		string spriteName = spritesToLoad[index];
		string filePath = "Map/" + spriteName; 
		ResourceRequest request = Resources.LoadAsync (filePath);
		yield return request;
		// The cast leaves the slot null when the asset is missing or isn't a Sprite.
		loadedSprites[index] = request.asset as Sprite;

		if (!willUnload) {
			LoadNextSprite ();	
		} else {
			// Runs when Unload was called mid-load. The forced path frees the sprites loaded so
			// far and clears the loading flag.
			Unload (true);
		}
    }

	/// <summary>
	/// Called after LoadSprite completed.
	///  If all sprites are loaded, we can proceed to show the piece.
	/// Otherwise, we continue to load the next sprite.
	/// </summary>
    void LoadNextSprite()
    {
		// With three names, indices 0, 1 and 2 load in turn, and the piece is built after index 2.
		if (loadIndex < spritesToLoad.Length - 1)
        {
            StartCoroutine(LoadSprite(++loadIndex));
        }
		else
		{
			SetPiece();
        }
    }

	private void SetPiece()
	{
		SetBg();
		SetDarkness();
	}

	private void SetBg()
    {
		// Instantiate is synchronous, and SetBg sets _isReady before SetDarkness runs, so the
		// SetDarknessMode call from SetDarkness passes its _isReady guard.
		container = Instantiate(prefab);

        Transform container_transform = container.transform;
		container_transform.parent = transform;
		container_transform.localPosition = Vector3.zero;
		container_transform.localScale = Vector3.one;
      
		_isReady = true;
		_isLoading = false;
	}

	private void SetDarkness()
	{
		// Darkness show Only for a map piece that has darkness prefab
		Transform darknessContainer = container.transform.Find("Darkness");
		if (darknessContainer == null)
			return;
		
		// Get all MapLights
		Transform lightsContainer = darknessContainer.Find ("Lights");
		if (lightsContainer != null)
		{
			darknessLights = new MapLight[lightsContainer.childCount];
			for (int i = 0; i < lightsContainer.childCount; ++i) {
				darknessLights [i] = lightsContainer.GetChild (i).GetComponent<MapLight> ();
			}	
		}
		
		Transform particleContainer = darknessContainer.Find("Particles");
		if (particleContainer != null)
		{
			darknessParticles = new ParticleSystem[particleContainer.childCount];
			for (int i = 0; i < particleContainer.childCount; ++i)
			{
				darknessParticles[i] = particleContainer.GetChild(i).GetComponent<ParticleSystem>();
			}
		}
		
		// Darkness is on only in Ninja mode and is applied on load without animation.
		bool enabled = (DataManager.Instance.currentLevelMode == LevelMode.Ninja);
		SetDarknessMode(enabled, false);
	}

	/// <summary>
	/// Toggle this piece's darkness mode.
	/// If this piece has no dark effect, do nothing.
	/// </summary>
	/// <param name="enabled">Enabled.</param>
	/// <param name="withAnimation">Whether or not to have lights show/hide animation.</param>
	/// <param name="time">Time.</param>
	/// <param name="delay">Delay time.</param>
	public void SetDarknessMode(bool enabled, bool withAnimation = true, float time = 1f, float delay = 0f)
	{
		if (!_isReady)
			return;
		
		// Lights
		if (darknessLights != null)
		{
			if (enabled)
			{
				foreach (MapLight light in darknessLights)
					light.Show(withAnimation, delay);
			}
			else {
				foreach (MapLight light in darknessLights)
					light.Hide(withAnimation, delay);
			}
		}
		
		// Particles
		if (darknessParticles != null) {
			
			foreach (ParticleSystem particle in darknessParticles)
			{
				// When darkness turns off with animation, particles stay active and only stop
				// emitting, so live particles play out.
				if (enabled || !withAnimation)
					particle.gameObject.SetActive(enabled);
				
				if (enabled)
					particle.Play();
				else particle.Stop();
			}
		}
	}

	private void OnUnload()
	{
		darknessLights = null;
		darknessParticles = null;
	}

	private void OnDestroy()
	{
		// Forced, so sprites are released even while a load is still marked as running.
		Unload(true);
	}
}
