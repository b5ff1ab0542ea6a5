/*
 * Static project settings: store ids, gameplay limits, layer and path names, and a USER_TYPE
 * switch from which the derived flags below are computed.
 */
using UnityEngine;

namespace iSlash
{
	/// <summary>
	/// Simple config class
	/// </summary>
	public static class Config
	{
		//
		//SETTINGS
		//

		public enum UserType
		{
			InternalTester,
			ExternalTester,
			AppStore
		}

		/// <summary>
		/// Changing this one value switches all three derived flags at once.
		/// </summary>
		public static UserType USER_TYPE = UserType.AppStore;

		public static string appStoreId = "YOUR_APP_STORE_ID";
		public static string googlePlayId = "com.duellogames.iSlash2";

		public static int remoteNotificationLevelForAsk = 8;

		public static float decalDistanceFromShape = 0.0001f;
		public static float pixelToPointRatio = 0.01f;
		public static int maxScore = 25000;
		public static int totalLevel = 100;
		public static int levelExitEnergyLose = 1;
		public static bool FORCE_TO_USE_LOCAL_GAME_DATA = false;


		//
		//GENERAL
		//
		public static int tweenIdGame = 100;
		public static string layerName3D = "3D";
		public static string layerName3DFront = "3D Front";
		public static string layerNameUI = "UI";
		public static string sortingLayerNameGUI = "GUI";
		public static string sortingLayerNameBackground = "Background";
		/// <summary>
		/// Relative path that MainController expands with FileUtils.GetFullPath and creates at
		/// start-up if missing.
		/// </summary>
		public static string profilePictureCachePath = "Cache/ProfilePics/";
		public static int profilePictureExpireDays = 3;

		public static float uiContentMargin = 0.2f;
		
		public static string rawDataPath = "Assets/_RawData/";
		public static string levelDataFilename = "LevelData";
		public static string gameSettingsFilename = "GameSettings";
		
		//Derived properties
		public static bool SEND_ANALYTICS_DATA
		{
			// Only AppStore sends analytics and only InternalTester unlocks every level and loads
			// data from documents; ExternalTester gets none of these.
			get { return USER_TYPE == UserType.AppStore; }
		}
		
		public static bool ALL_LEVELS_IS_UNLOCKED
		{
			get { return USER_TYPE == UserType.InternalTester; }
		}
		
		public static bool LOAD_DATA_FROM_DOCUMENTS
		{
			get { return USER_TYPE == UserType.InternalTester; }
		}
	}
}
