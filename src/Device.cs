using UnityEngine;

/// <summary>
/// Screen data read once at start: the size of the screen in the orthographic (UI) camera's world
/// units, and the Android SDK level.
/// </summary>
public static class Device
{
	// Half the height of the 1024 px design screen at 100 px per unit, used when no camera is up yet.
	private const float defaultOrthographicSize = 5.12f;

	private static float _orthoScreenWidth;
	private static float _orthoScreenHeight;

	public static float orthoScreenWidth
	{
		get { return _orthoScreenWidth; }
	}

	public static float orthoScreenHeight
	{
		get { return _orthoScreenHeight; }
	}

	public static void InitDeviceData()
	{
		Camera camera = Camera.main;
		_orthoScreenHeight = (camera != null ? camera.orthographicSize : defaultOrthographicSize) * 2f;
		_orthoScreenWidth = _orthoScreenHeight * Screen.width / Screen.height;
	}

	/// <summary>
	/// The API level from the Android OS string ("Android OS 4.4.2 / API-19 (...)"); 0 when it
	/// cannot be read. Other platforms have no SDK level and give int.MaxValue, so they never count
	/// as old Android devices.
	/// </summary>
	public static int GetAndoridSDKLevel()
	{
		if (Application.platform != RuntimePlatform.Android)
			return int.MaxValue;

		string os = SystemInfo.operatingSystem;
		int start = os != null ? os.IndexOf("API-") : -1;
		if (start < 0)
			return 0;

		start += 4;
		int end = start;
		while (end < os.Length && char.IsDigit(os[end]))
			end++;

		int level;
		return int.TryParse(os.Substring(start, end - start), out level) ? level : 0;
	}
}
