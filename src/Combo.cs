using UnityEngine;
using TMPro;

/// <summary>
/// Counts slices made in quick succession. A slice of at least comboMinSlicePercent of the board
/// within comboTimeOutInSeconds of the last one raises the count; at powerComboMinSlashCount the
/// power combo starts (the blade cuts iron) and lasts while slices keep coming within
/// powerComboTimeOutInSeconds. Times are game time.
/// </summary>
public class Combo : MonoBehaviour
{
	public TextMeshPro label;

	private float comboMinSlicePercent;
	private float comboTimeOut;
	private float powerComboTimeOut;
	private int powerComboMinSlashCount;

	private int count;
	private float lastSliceTime;
	private bool _isPowerComboMode;

	public bool isPowerComboMode { get { return _isPowerComboMode; } }

	void Awake()
	{
		BasicGameSettings settings = DataManager.Instance.basicSettings;
		comboMinSlicePercent = settings.comboMinSlicePercent;
		comboTimeOut = settings.comboTimeOutInSeconds;
		powerComboTimeOut = settings.powerComboTimeOutInSeconds;
		powerComboMinSlashCount = settings.powerComboMinSlashCount;

		label.text = "";
	}

	void Update()
	{
		if (count > 0 && Time.time - lastSliceTime > (_isPowerComboMode ? powerComboTimeOut : comboTimeOut))
		{
			EndCombo();
		}
	}

	private void OnShapeSliced(float slicePercentage)
	{
		if (slicePercentage < comboMinSlicePercent)
		{
			return;
		}

		float now = Time.time;
		count = count > 0 && now - lastSliceTime <= (_isPowerComboMode ? powerComboTimeOut : comboTimeOut) ? count + 1 : 1;
		lastSliceTime = now;

		label.text = count > 1 ? "x" + count : "";

		if (!_isPowerComboMode && powerComboMinSlashCount > 0 && count >= powerComboMinSlashCount)
		{
			_isPowerComboMode = true;
			EventManager.PowerComboStart();
		}
	}

	private void EndCombo()
	{
		count = 0;
		label.text = "";

		if (_isPowerComboMode)
		{
			_isPowerComboMode = false;
			EventManager.PowerComboEnd();
		}
	}

	void OnEnable()
	{
		EventManager.OnShapeSliced += OnShapeSliced;
		EventManager.OnGameReset += EndCombo;
		EventManager.OnGameOver += EndCombo;
		EventManager.OnLevelComplete += EndCombo;
	}

	void OnDisable()
	{
		UnregisterEvents();
	}

	void OnDestroy()
	{
		UnregisterEvents();
	}

	void UnregisterEvents()
	{
		EventManager.OnShapeSliced -= OnShapeSliced;
		EventManager.OnGameReset -= EndCombo;
		EventManager.OnGameOver -= EndCombo;
		EventManager.OnLevelComplete -= EndCombo;
	}
}
