/*
 * Shows the energy item's count as a badge number plus a ring of bar segments, splitting the count
 * into major and minor parts through Energy.GetEnergyCounts. The ring has one segment per
 * basicSettings.energyUnit. Count changes arrive through OnInGameItemChanged. While an animation
 * is playing, only the newest value is kept, and OnEnergyAnimDidFinish applies it, so the changes
 * animate one after another. Each bar has its own material, and HOTween color tweens fade those
 * materials in and out. The badge number changes later, when OnChangeMajorValue or
 * OnMajorLoseCount consumes majorValueForAnim. Releasing a touch that began on the button opens
 * the energy purchase popup.
 */
using UnityEngine;
using Holoville.HOTween;
using TMPro;

public class EnergyButton : GameBoardButton {
		
	public GameObject badge;
	public TextMeshPro badgeLabel;
	
	public GameObject energyBarPrefab;
	public GameObject energyLoseCountPrefab;
	
	private InGameItem energyItem;
	private Animator animator;
	private GameObject[] bars;
	private Material[] barMaterials;
	
	/// <summary>
	/// Number of bar segments, taken from basicSettings.energyUnit.
	/// </summary>
	private int maxMinor;
	
	/// <summary>
	/// These start at -1, so the first SetEnegry call with any count of zero or more passes the
	/// equality check.
	/// </summary>
	private int energy = -1;
	private int major = -1;
	
	private int minor = -1;
	
	/// <summary>
	/// -1 means no value is queued.
	/// </summary>
	private int nextEnergyValue = -1;
	
	/// <summary>
	/// -1 means no badge value is pending, and the two badge handlers write the label only when it
	/// is set.
	/// </summary>
	private int majorValueForAnim = -1;
	
	private bool isPlaying;
	
	private bool skipNextFinish;
	
	private Color barColor = new Color(232.0f/255.0f, 158.0f/255.0f, 33.0f/255.0f);
	/// <summary>
	/// Gap in degrees between adjacent bars.
	/// </summary>
	private float barSpace = 6f;
	
	private bool isPressed;
	
	private DataManager dataManager;
	
	protected override void Awake() {
		
		base.Awake();
		
		dataManager = DataManager.Instance;
		
		energyItem = dataManager.energyItem;
		
		animator = GetComponent<Animator>();
		
		maxMinor = dataManager.basicSettings.energyUnit;
		InitBars(maxMinor);
		
		// The starting count is shown without animation.
		SetEnegry(energyItem.count, false);
	}
	
	private void InitBars(int count) {
		
		bars = new GameObject[count];
		barMaterials = new Material[count];
		
		// With 10 bars and a 6-degree gap, each bar spans (360 - 60) / 10 = 30 degrees, so bar i
		// covers 36i to 36i + 30.
		float angle = (360f - barSpace*maxMinor)/maxMinor;
		float startAngle = 0f;
		
		for (int i=0; i<count; i++) {
			
			GameObject bar = GameObject.Instantiate(energyBarPrefab);
			bar.name = "Bar " + (i+1);
			bars[i] = bar;
			
			Transform barTransform = bar.transform;
			barTransform.parent = this.transform;
			barTransform.localPosition = new Vector3(0f, 0f, -0.1f);
			
			// Renderer.material returns a per-renderer material instance, so tinting or tweening
			// one bar leaves the others unchanged.
			Material material = bar.GetComponent<Renderer>().material;
			material.color = barColor;
			barMaterials[i] = material;
			
			BuildCircleMesh circleMesh = bar.GetComponent<BuildCircleMesh>();
			circleMesh.startAngle = startAngle;
			circleMesh.endAngle = startAngle + angle;
			startAngle += (barSpace + angle);
		}
	}
	
	private void AddEnergyAnim(int newEnergy) {
		
		// A newer value replaces any queued one, so intermediate counts are never shown.
		if (isPlaying) {
			nextEnergyValue = newEnergy;
		}
		else {
			SetEnegry(newEnergy);
		}
	}
	
	private void SetEnegry(int newEnergy, bool withAnimation = true) {
		
		// An unchanged count returns at once and starts no animation.
		if (newEnergy == energy) {
			return;
		}
		
		int newMajor, newMinor;
		
		Energy.GetEnergyCounts(newEnergy, out newMajor, out newMinor);
		
		if (withAnimation) {
			isPlaying = true;
		}
		
		// Without animation, a major count of 0 is shown as badge "1" with every bar hidden.
		if (!withAnimation) {
			if (newMajor == 0) {
				newMajor = 1;
				newMinor = 0;
			}
			
			badgeLabel.text = newMajor.ToString();
			
			for (int i=0; i<bars.Length; i++) {
				bars[i].SetActive(i < newMinor);
			}
		}
		else {
			
			// On a decrease with the same major, bars fade from the old minor down to the new one.
			// Otherwise the major-loss sequence runs.
			if (newEnergy<energy) {
				if (newMajor == major) {
					ShowMinorLostAnim(newMinor, minor);
				}
				else if (major != newMajor) {
					ShowMajorLostAnim(newMajor, major, newMinor, minor);
				}
				else {
					ShowMinorLostAnim(0, minor);
				}
			}
			else {
				// On an increase, a higher major plays the win sequence. Otherwise bars fill from
				// the current minor up to the new one.
				if (major < newMajor) {
					ShowMajorWinAnim(newMajor, newMinor);
				}
				else {
					ShowMinorFillAnim(newMinor, minor, 0f);
				}
			}
		}
		
		// These fields are stored only after the animations start, because ShowMajorWinAnim reads
		// the old minor through the field.
		energy = newEnergy;
		major = newMajor;
		minor = newMinor;
	}
	
	private void ShowMajorWinAnim(int newMajor, int newMinor) {
		
		int fromMinor = minor;
		// The minor count has wrapped. For example, going from minor 4 to minor 1 hides bars 1 to
		// 3 at once and refills bar 0 from transparent after 0.3 s.
		if (newMinor < minor) {
			for (int i=newMinor; i<minor; i++) {
				bars[i].SetActive(false);
			}
			fromMinor = 0;
		}
		
		ShowMinorFillAnim(newMinor, fromMinor, 0.3f);
		
		animator.SetTrigger("Win");
		
		majorValueForAnim = newMajor;
	}
	
	void ShowMajorLostAnim(int newMajor, int oldMajor, int newMinor, int oldMinor) {
		
		// Both the fade-out and the refill report finishing; only the later report counts.
		skipNextFinish = oldMinor > 0;
		
		ShowMinorLostAnim(0, oldMinor);
		// The refill waits 1 s, which is after the fade-out's 0.2 s delay plus 0.5 s duration (0.7
		// s in total).
		ShowMinorFillAnim(newMinor, 0, 1f);
		
		animator.SetTrigger("Lose");
		
		majorValueForAnim = newMajor;
	}
	
	private void ShowMinorLostAnim(int newMinor, int oldMinor) {
		
		// Runs from the top bar down. Every bar turns white, waits 0.2 s, then fades to
		// transparent over 0.5 s. If oldMinor is not above newMinor, no tween runs and no finish
		// is reported.
		for (int i=oldMinor-1; i>=newMinor; i--) {
			
			barMaterials[i].color = Color.white;
			
			TweenParms parms = new TweenParms();
			parms.Delay(0.2f);
			parms.Prop("color", new Color(1f,1f,1f,0f));
			
			// The bar and the flag are passed through to e.parms. Only the bar at index newMinor,
			// the last one faded, reports that the animation has finished.
			parms.OnComplete(OnMinorLostAnimDidFinish, bars[i], i == newMinor);
			
			HOTween.To(barMaterials[i], 0.5f, parms);
		}
		
		
	}
	
	void OnMinorLostAnimDidFinish(TweenEvent e) {
		
		GameObject bar = (GameObject)e.parms[0];
		bar.SetActive(false);
		
		if ((bool)e.parms[1]) {
			OnEnergyAnimDidFinish();
		}
	}
	
	private void ShowMinorFillAnim(int newMinor, int oldMinor, float delay) {
		
		if (newMinor == oldMinor) {
			// Even with nothing to fill, finishing is still reported, so the queue moves on and
			// isPlaying can clear.
			OnEnergyAnimDidFinish();
			return;
		}
		
		for (int i=oldMinor; i<newMinor; i++) {
			
			TweenParms parms = new TweenParms();
			// The start of each bar is staggered by its index. For example, filling bars 2 to 4
			// with delay 0 starts them at 0.10, 0.15 and 0.20 s.
			parms.Delay(delay + i*0.05f);
			parms.Prop("color", barColor);
			parms.OnStart(OnMinorFillAnimStart, bars[i], barMaterials[i]);
			
			// The last bar has the longest delay and the same duration as the others, so it
			// finishes last and is the only one that reports.
			if (i == newMinor-1) {
				parms.OnComplete(OnEnergyAnimDidFinish);
			}
			
			HOTween.To(barMaterials[i], 0.35f, parms);
		}
	}
	
	/// <summary>
	/// The bar is shown only when its tween starts, at zero alpha, so it stays hidden through the
	/// delay and then fades in.
	/// </summary>
	void OnMinorFillAnimStart(TweenEvent e) {
		
		GameObject bar = (GameObject)e.parms[0];
		bar.SetActive(true);
		
		Material material = (Material)e.parms[1];
		Color color = barColor;
		color.a = 0f;
		material.color = color;
	}
	
	protected override void OnButtonDown() {
		
		base.OnButtonDown();
		
		isPressed = true;
	}
	
	protected override void OnButtonUp(bool byTouch) {
		
		base.OnButtonUp(byTouch);
		
		// The popup opens only if the press began on this button and the release came from touch.
		// Clearing the flag gives one popup per press.
		if (isPressed && byTouch) {
			
			isPressed = false;
			
			Popup popup = PopupManager.CreateEnergyBuyBigPopup("EnergyButton");
			popup.Show(true, true);
		}
	}
	
	void OnChangeMajorValue() {
		
		// The pending value is written once and then cleared, so a second call leaves the label
		// alone.
		if (majorValueForAnim != -1) {
			badgeLabel.text = majorValueForAnim.ToString();
		}
		majorValueForAnim = -1;
	}
	
	void OnMajorLoseCount() {
		
		if (majorValueForAnim != -1) {
			badgeLabel.text = majorValueForAnim.ToString();
		}
		majorValueForAnim = -1;
		
		// Spawns the lose-count effect 0.2 in front of the button, in world space.
		GameObject obj = GameObject.Instantiate(energyLoseCountPrefab);
		
		Vector3 position = transform.position;
		position.z -= 0.2f;
		obj.transform.position = position;
	}
	
	
	//Events
	
	void OnInGameItemChanged(InGameItem item) {
		
		if (item.settings.key == InGameItemKeys.GetEnergyKey()) {
			AddEnergyAnim(item.count);
		}
	}
	
	
	//Anim events
	
	void OnEnergyAnimDidFinish() {
		
		// Consumes exactly one finish report.
		if (skipNextFinish) {
			skipNextFinish = false;
			return;
		}
		
		// A queued value starts the next animation, and isPlaying stays true across the whole
		// chain.
		if (nextEnergyValue != -1) {
			int value = nextEnergyValue;
			nextEnergyValue = -1;
			SetEnegry(value);
		}
		else {
			isPlaying = false;
		}
	}
	
	
	protected override void OnDestroy() {
		
		base.OnDestroy();
		
		// Kills the tweens on the bar materials so that their callbacks do not run after the
		// button is gone.
		foreach (Material material in barMaterials) {
			HOTween.Kill(material);
		}
	}
	
	protected override void OnEnable() {
		
		base.OnEnable();
		
		EventManager.OnInGameItemChanged += OnInGameItemChanged;
	}
	
	protected override void UnsubscribeEvent() {
		
		base.UnsubscribeEvent();
		
		EventManager.OnInGameItemChanged -= OnInGameItemChanged;
	}
}
