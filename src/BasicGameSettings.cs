using UnityEngine;
using System;
using System.Xml;
using System.Globalization;
using Ixtefen;

/// <summary>
/// Tuning values read from XML elements; a field whose element is missing stays 0, false or null.
/// </summary>
public class BasicGameSettings
{
	private int _ninjaModeMinLevel;
	private float _saveMeMinPercent;
	private float _comboMinSlicePercent;
	private float _comboTimeOutInSeconds;
	private float _powerComboTimeOutInSeconds;
	private int _powerComboMinSlashCount;

	private int _energyUnit;
	private int _energyRefillVideoMaxWatchCount;
	private int _energyRefillVideoSecondsBetweenWatch;
	private bool _forceUserToPurchase;

	private float[] _defaultObstacleSpeeds;
	private float[] _defaultObstacleRotationSpeeds;

	private int _levelCompleteReward;

	private float _userDataMinSyncTime;

	private int _welcomeSocialPopupLaunchesUntilPrompt;
	private int _welcomeSocialPopupSecondsBetweenPrompts;

	private bool _priorityBiggestPercentageBonus;
	private float _bonusPriorityPercentageToleration;

	private int _bonusMissCountForTouchReminder;
	private int _bonusMissCountForTouchReminderFirstTime;
	private int _bonusMissCountForResetTouchTutorial;
	private int _bonusTouchReminderShowCountLimit;
	private int _bonusTouchReminderLevelLimit;

	private int _bombBoosterMaxUseCountInLevel;
	private int _bombBoosterNeededMinStarCount;
	private int _shieldBoosterMaxUseCountSameTime;

	/// <summary>
	/// Unknown elements are ignored and a repeated element overwrites the earlier value. Parse
	/// throws on malformed numbers, and floats are parsed in the invariant culture.
	/// </summary>
	public BasicGameSettings(XmlNodeList nodeList)
	{
		foreach (XmlNode node in nodeList)
		{
			string nodeName = node.Name;

			if(nodeName == "saveMinPercentage")
			{
				_saveMeMinPercent = float.Parse(node.InnerText, CultureInfo.InvariantCulture);
			}
			else if(nodeName == "ninjaModeMinLevel")
			{
				_ninjaModeMinLevel = int.Parse(node.InnerText);
			}
			else if(nodeName == "comboMinSlicePercent")
			{
				_comboMinSlicePercent = float.Parse(node.InnerText, CultureInfo.InvariantCulture);
			}
			else if(nodeName == "comboTimeOutInSeconds")
			{
				_comboTimeOutInSeconds = float.Parse(node.InnerText, CultureInfo.InvariantCulture);
			}
			else if(nodeName == "powerComboTimeOutInSeconds")
			{
				_powerComboTimeOutInSeconds = float.Parse(node.InnerText, CultureInfo.InvariantCulture);
			}
			else if(nodeName == "comboPowerSlashMinSlashCount")
			{
				_powerComboMinSlashCount = int.Parse(node.InnerText);
			}
			else if(nodeName == "energyUnit")
			{
				_energyUnit = int.Parse(node.InnerText);
			}
			else if(nodeName == "energyRefillVideoMaxWatchCount")
			{
				_energyRefillVideoMaxWatchCount = int.Parse(node.InnerText);
			}
			else if(nodeName == "energyRefillVideoSecondsBetweenWatch")
			{
				_energyRefillVideoSecondsBetweenWatch = int.Parse(node.InnerText);
			}
			else if(nodeName == "forceUserToPurchase")
			{
				// Only the exact text "1" means true; "true" or " 1" read as false.
				_forceUserToPurchase = (node.InnerText == "1") ? true : false;
			}
			else if(nodeName == "obstacleSpeed")
			{
				// One entry per obstacle type, indexed by type value minus one.
				_defaultObstacleSpeeds = Utils.ConvertToFloatArray(node.InnerText);
			}
			else if(nodeName == "obstacleRotationSpeed")
			{
				_defaultObstacleRotationSpeeds = Utils.ConvertToFloatArray(node.InnerText);
			}
			else if(nodeName == "levelCompleteReward")
			{
				_levelCompleteReward = int.Parse(node.InnerText);
			}
			else if(nodeName == "userDataMinSyncTime")
			{
				_userDataMinSyncTime = float.Parse(node.InnerText, CultureInfo.InvariantCulture);
			}
			else if(nodeName == "welcomeSocialPopupLaunchesUntilPrompt")
			{
				_welcomeSocialPopupLaunchesUntilPrompt = int.Parse(node.InnerText);
			}
			else if(nodeName == "welcomeSocialPopupSecondsBetweenPrompts")
			{
				_welcomeSocialPopupSecondsBetweenPrompts = int.Parse(node.InnerText);
			}
			else if(nodeName == "priorityBiggestPercentageBonus")
			{
				_priorityBiggestPercentageBonus = (node.InnerText == "1") ? true : false;
			}
			else if(nodeName == "bonusPriorityPercentageToleration")
			{
				_bonusPriorityPercentageToleration = float.Parse(node.InnerText, CultureInfo.InvariantCulture);
			}
			else if(nodeName == "bonusMissCountForTouchReminder")
			{
				_bonusMissCountForTouchReminder = int.Parse(node.InnerText);
			}
			else if(nodeName == "bonusMissCountForTouchReminderFirstTime")
			{
				_bonusMissCountForTouchReminderFirstTime = int.Parse(node.InnerText);
			}
			else if(nodeName == "bonusMissCountForResetTouchTutorial")
			{
				_bonusMissCountForResetTouchTutorial = int.Parse(node.InnerText);
			}
			else if(nodeName == "bonusTouchReminderShowCountLimit")
			{
				_bonusTouchReminderShowCountLimit = int.Parse(node.InnerText);
			}
			else if(nodeName == "bonusTouchReminderLevelLimit")
			{
				_bonusTouchReminderLevelLimit = int.Parse(node.InnerText);
			}
			else if(nodeName == "bombBoosterMaxUseCountInLevel")
			{
				_bombBoosterMaxUseCountInLevel = int.Parse(node.InnerText);
			}
			else if(nodeName == "bombBoosterNeededMinStarCount")
			{
				_bombBoosterNeededMinStarCount = int.Parse(node.InnerText);
			}
			else if(nodeName == "shieldBoosterMaxUseCountSameTime")
			{
				_shieldBoosterMaxUseCountSameTime = int.Parse(node.InnerText);
			}
		}
	}

	/// <summary>
	/// Gets the ninja mode minimum level.
	/// </summary>
	/// <value>The ninja mode minimum level.</value>
	public int ninjaModeMinLevel
	{
		get { return _ninjaModeMinLevel; }
	}

	/// <summary>
	/// Gets the save minimum percentage.
	/// </summary>
	/// <value>The save minimum percentage.</value>
	public float saveMeMinPercentage
	{
		get { return _saveMeMinPercent; }
	}

	/// <summary>
	/// Gets the combo minimum slice percentage.
	/// </summary>
	/// <value>The combo minimum slice percentage.</value>
	public float comboMinSlicePercent
	{
		get { return _comboMinSlicePercent; }
	}

	/// <summary>
	/// Gets the combo time out in seconds.
	/// </summary>
	/// <value>The combo time out in seconds.</value>
	public float comboTimeOutInSeconds
	{
		get { return _comboTimeOutInSeconds; }
	}

	/// <summary>
	/// Gets the power combo time out in seconds.
	/// </summary>
	/// <value>The power combo time out in seconds.</value>
	public float powerComboTimeOutInSeconds
	{
		get { return _powerComboTimeOutInSeconds; }
	}
	
	/// <summary>
	/// Gets the power combo minimum slash count.
	/// </summary>
	/// <value>The power combo minimum slash count.</value>
	public int powerComboMinSlashCount
	{
		get { return _powerComboMinSlashCount; }
	}

	/// <summary>
	/// Gets the energy unit.
	/// </summary>
	/// <value>The energy unit.</value>
	public int energyUnit
	{
		get { return _energyUnit; }
	}

	/// <summary>
	/// Gets the energy refill video max watch count.
	/// </summary>
	/// <value>The energy refill video max watch count.</value>
	public int energyRefillVideoMaxWatchCount
	{
		get { return _energyRefillVideoMaxWatchCount; }
	}

	/// <summary>
	/// Gets the energy refill video seconds between watch.
	/// </summary>
	/// <value>The energy refill video seconds between watch.</value>
	public int energyRefillVideoSecondsBetweenWatch
	{
		get { return _energyRefillVideoSecondsBetweenWatch; }
	}

	/// <summary>
	/// Gets a value indicating whether to force the user to purchase or not.
	/// </summary>
	/// <value><c>true</c> if force user to purchase; otherwise, <c>false</c>.</value>
	public bool forceUserToPurchase
	{
		get { return _forceUserToPurchase; }
	}

	/// <summary>
	/// Returns the default speed of the desired obstacle type.
	/// </summary>
	/// <returns>The speed.</returns>
	/// <param name="type">Type.</param>
	public float DefaultObstacleSpeed(ObstacleType type)
	{
		// Obstacle type values start at 1, so type 1 reads element 0; a type of 0 or one past the
		// array length throws, as does a missing obstacleSpeed element.
		return _defaultObstacleSpeeds[(int)type - 1];
	}

	/// <summary>
	/// Returns the default rotation speed of the desired obstacle type.
	/// </summary>
	/// <returns>The rotation speed.</returns>
	/// <param name="type">Type.</param>
	public float DefaultObstacleRotationSpeed(ObstacleType type)
	{
		// Same 1-based mapping as DefaultObstacleSpeed, read from the obstacleRotationSpeed array.
		return _defaultObstacleRotationSpeeds[(int)type - 1];
	}

	/// <summary>
	/// Gets the level complete reward.
	/// </summary>
	/// <value>The level complete reward.</value>
	public int levelCompleteReward
	{
		get { return _levelCompleteReward; }
	}

	/// <summary>
	/// Gets the user data min sync time.
	/// </summary>
	/// <value>The user data min sync time.</value>
	public float userDataMinSyncTime
	{
		get { return _userDataMinSyncTime; }
	}

	/// <summary>
	/// Gets the welcome social popup launches until prompt.
	/// </summary>
	/// <value>The welcome social popup launches until prompt.</value>
	public int welcomeSocialPopupLaunchesUntilPrompt
	{
		get { return _welcomeSocialPopupLaunchesUntilPrompt; }
	}

	/// <summary>
	/// Gets the welcome social popup seconds between prompts.
	/// </summary>
	/// <value>The welcome social popup seconds between prompts.</value>
	public int welcomeSocialPopupSecondsBetweenPrompts
	{
		get { return _welcomeSocialPopupSecondsBetweenPrompts; }
	}

	/// <summary>
	/// Gets a value indicating whether the bonus priority is biggest percentage bonus.
	/// </summary>
	/// <value><c>true</c> if priority biggest percentage bonus; otherwise, <c>false</c>.</value>
	public bool priorityBiggestPercentageBonus
	{
		get { return _priorityBiggestPercentageBonus; }
	}

	/// <summary>
	/// Gets the bonus priority percentage toleration.
	/// </summary>
	/// <value>The bonus priority percentage toleration.</value>
	public float bonusPriorityPercentageToleration
	{
		get { return _bonusPriorityPercentageToleration; }
	}

	/// <summary>
	/// Gets the bonus miss count for touch reminder.
	/// </summary>
	/// <value>The bonus miss count for touch reminder.</value>
	public int bonusMissCountForTouchReminder
	{
		get { return _bonusMissCountForTouchReminder; }
	}

	/// <summary>
	/// Gets the bonus miss count for touch reminder first time.
	/// </summary>
	/// <value>The bonus miss count for touch reminder first time.</value>
	public int bonusMissCountForTouchReminderFirstTime
	{
		get { return _bonusMissCountForTouchReminderFirstTime; }
	}

	/// <summary>
	/// Gets the bonus miss count for reset touch tutorial.
	/// </summary>
	/// <value>The bonus miss count for reset touch tutorial.</value>
	public int bonusMissCountForResetTouchTutorial
	{
		get { return _bonusMissCountForResetTouchTutorial; }
	}

	/// <summary>
	/// Gets the bonus touch reminder show count limit.
	/// </summary>
	/// <value>The bonus touch reminder show count limit.</value>
	public int bonusTouchReminderShowCountLimit
	{
		get { return _bonusTouchReminderShowCountLimit; }
	}

	/// <summary>
	/// Gets the bonus touch reminder level limit.
	/// </summary>
	/// <value>The bonus touch reminder level limit.</value>
	public int bonusTouchReminderLevelLimit
	{
		get { return _bonusTouchReminderLevelLimit; }
	}

	/// <summary>
	/// Gets the bomb booster max use count in level.
	/// </summary>
	/// <value>The bomb booster max use count in level.</value>
	public int bombBoosterMaxUseCountInLevel
	{
		get { return _bombBoosterMaxUseCountInLevel; }
	}

	/// <summary>
	/// Gets the bomb booster needed minimum star count.
	/// </summary>
	/// <value>The bomb booster needed minimum star count.</value>
	public int bombBoosterNeededMinStarCount
	{
		get { return _bombBoosterNeededMinStarCount; }
	}

	/// <summary>
	/// Gets the shield booster max use count at the same time.
	/// </summary>
	/// <value>The shield booster max use count same time.</value>
	public int shieldBoosterMaxUseCountSameTime
	{
		get { return _shieldBoosterMaxUseCountSameTime; }
	}
}
