/*
 * Chooses a quality preset, kept in PlayerPrefs under "QualityPreset", and turns it into three
 * per-area quality levels. It applies those levels to Unity's QualitySettings and broadcasts them
 * through EventManager.QualitySettingsChanged. Init runs once: it reads the saved preset, or else
 * picks Low when Device.GetAndoridSDKLevel() returns 20 or less and High otherwise, then applies
 * the choice without saving it. Every change goes through SetQualitySettings, which maps the game
 * level to a Unity quality index and raises the event, so listeners see each update, including the
 * first.
 */
using UnityEngine;
using System;

public class QualityManager {

    const string qualityPresetKey = "QualityPreset";

    public enum QualityPreset {
        Low,
        Medium,
        High
    }

    public enum QualityLevel {
        Low,
        Medium,
        High
    }

	public struct QualityLevelSettings {
		public QualityLevel gameQuality;
		public QualityLevel particleQuality;
		public QualityLevel materialQuality;

		public QualityLevelSettings(QualityLevel aGameQuality, QualityLevel aParticleQuality, QualityLevel aMaterialQuality) {
			gameQuality = aGameQuality;
			particleQuality = aParticleQuality;
			materialQuality = aMaterialQuality;
		}
	}
   
    /// <summary>
    /// Holds the enum default, Low, until Init or a setter assigns it.
    /// </summary>
    private static QualityPreset _selectedQualityPreset;
    private static QualityLevelSettings _qualitySettings;

    /// <summary>
    /// Guards Init, so later calls keep the current preset instead of reading PlayerPrefs again.
    /// </summary>
    private static bool _init = false;

    public static QualityLevelSettings qualitySettings {
        get {
            return _qualitySettings;
        }
    }

    public static QualityPreset selectedQualityPreset {
        get {
            return _selectedQualityPreset;
        }
    }

    public static void Init() {
        if (_init) {
            return;
        }

        _init = true;

        QualityPreset qualityPreset;
        if (PlayerPrefs.HasKey(qualityPresetKey)) {
            qualityPreset = ParseQualityPreset(PlayerPrefs.GetString(qualityPresetKey));
        } else {

            bool lowQuality = Device.GetAndoridSDKLevel() <= 20;
            qualityPreset = lowQuality ? QualityPreset.Low : QualityPreset.High;
        }

        // Passing save as false means the first apply neither writes PlayerPrefs nor hits the
        // same-preset early return. That return would otherwise skip applying Low, because the
        // field already holds Low.
        SetQualityPreset(qualityPreset, false);
    }

    /// <summary>
    /// Only High is special-cased, so Low and Medium produce identical settings: game Low, particle
    /// Medium, material Medium. High produces game Medium, particle High, material Medium.
    /// </summary>
    private static QualityLevelSettings GetQualitySettings(QualityPreset preset) {
        QualityLevelSettings settings = new QualityLevelSettings();

		if (preset == QualityPreset.High) {
			settings.gameQuality = QualityLevel.Medium;
			settings.particleQuality = QualityLevel.High;
			settings.materialQuality = QualityLevel.Medium;
		} else {
			settings.gameQuality = QualityLevel.Low;
			settings.particleQuality = QualityLevel.Medium;
			settings.materialQuality = QualityLevel.Medium;
		}

        return settings;
    }

    /// <summary>
    /// An unknown name falls back to High through ParseQualityPreset, and the result is saved.
    /// </summary>
    public static void SetQualityPreset(string presetName) {
        
       SetQualityPreset(ParseQualityPreset(presetName));
    }

    private static void SetQualityPreset(QualityPreset preset, bool save = true) {
        Debug.Log(" * Game Quality Preset: " + preset);

        // With save on, choosing the preset already selected returns right after the log, without
        // reapplying or saving.
        if (save && preset == _selectedQualityPreset) {
            return;
        }

        _selectedQualityPreset = preset;
        SetQualitySettings(GetQualitySettings(preset));
        
        if (save) {
            PlayerPrefs.SetString(qualityPresetKey, preset.ToString());
        }
    }

    private static void SetQualitySettings(QualityLevelSettings settings) {
        _qualitySettings = settings;

        int qualityIndex;
        // Only gameQuality reaches Unity; the particle and material levels travel to listeners
        // through the event.
        switch (settings.gameQuality) {

            case QualityLevel.Low:   qualityIndex = 0; break;
            case QualityLevel.Medium:qualityIndex = 1; break;

            case QualityLevel.High:  
            default: 
                // High and any unrecognised value map to index 2. The indices are positions in the
                // project's Unity quality list.
                qualityIndex = 2; break;
        }
        
        // The true argument tells Unity to apply expensive changes, such as anti-aliasing,
        // immediately.
        QualitySettings.SetQualityLevel(qualityIndex, true);

        EventManager.QualitySettingsChanged(settings);
    }

    private static QualityPreset ParseQualityPreset(string presetName) {
        // The default of High means a failed parse logs a warning and yields High instead of
        // throwing. The match is case-sensitive, so "Medium" parses but "medium" falls back to
        // High.
        QualityPreset qualityPreset = QualityPreset.High;
        try {
            qualityPreset = (QualityPreset) Enum.Parse(typeof(QualityPreset), presetName);
        } catch (Exception ex) {
            Debug.LogWarning("Undefined Quality Presets: " + presetName + " - Message: " + ex.Message);
        }

        return qualityPreset;
    }

    /// <summary>
    /// Draws three columns of buttons, Game, Material and Particle from left to right, with one row
    /// per QualityLevel value; it must run inside OnGUI. For a screen width of 1080, the columns
    /// sit at x 710, 830 and 950, and the rows at y 60, 90 and 120.
    /// </summary>
    public static void DrawDebugGUI() {
        Vector2 buttonSize = new Vector2(120, 30);
        Vector2 buttonLeft = new Vector2(Screen.width - buttonSize.x - 10, 60);

        Array qualityLevels = Enum.GetValues(typeof(QualityLevel));
        for (int i = 0; i < qualityLevels.Length; ++i) {
            QualityLevel level = (QualityLevel) qualityLevels.GetValue(i);
            if (GUI.Button(new Rect(new Vector2(buttonLeft.x - buttonSize.x * 2, buttonLeft.y + i * buttonSize.y), buttonSize), "Game " + level.ToString())) {
                // Copies the struct, changes one field and reapplies it, so the other two levels
                // stay as they were.
                QualityLevelSettings settings = _qualitySettings;
                settings.gameQuality = level;
                SetQualitySettings(settings);
            }
        }

        for (int i = 0; i < qualityLevels.Length; ++i) {
            QualityLevel level = (QualityLevel) qualityLevels.GetValue(i);
            if (GUI.Button(new Rect(new Vector2(buttonLeft.x - buttonSize.x, buttonLeft.y + i * buttonSize.y), buttonSize), "Material " + level.ToString())) {
                QualityLevelSettings settings = _qualitySettings;
                settings.materialQuality = level;
                SetQualitySettings(settings);
            }
        }

        for (int i = 0; i < qualityLevels.Length; ++i) {
            QualityLevel level = (QualityLevel) qualityLevels.GetValue(i);
            if (GUI.Button(new Rect(new Vector2(buttonLeft.x, buttonLeft.y + i * buttonSize.y), buttonSize), "Particle " + level.ToString())) {
                QualityLevelSettings settings = _qualitySettings;
                settings.particleQuality = level;
                SetQualitySettings(settings);
            }
        }
    }
}
