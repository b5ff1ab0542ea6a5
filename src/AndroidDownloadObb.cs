using UnityEngine;

public class AndroidDownloadObb : MonoBehaviour
{
    void Awake()
    {
        #if UNITY_ANDROID
        if (Application.platform == RuntimePlatform.Android)
        {
            var expPath = GooglePlayDownloader.GetExpansionFilePath();
            if (expPath == null)
            {
                Debug.LogWarning("GooglePlay-Expansion path not available");
                return;
            }
            var mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
            if (mainPath == null)
            {
                Debug.LogWarning("Fetching OBB");
                GooglePlayDownloader.FetchOBB();
            }
        }
        #endif
    }
}
