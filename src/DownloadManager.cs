/*
 * Downloads a URL with Unity's WWW inside a coroutine, writes the bytes to a path and reports the
 * outcome through one of two callbacks. The first instance to wake becomes the static Instance;
 * later instances are left as they are.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Ixtefen;

public class DownloadManager : MonoBehaviour {
	
	public delegate void DownloadFileAction(string filename);
	
	private static DownloadManager _instance;
    public static DownloadManager Instance {
        get {
            return _instance;
        }
    }

    void Awake () {
        if (_instance == null) {
            _instance = this;
		}
    }
	
	public void DownloadFile(string url, string path, DownloadFileAction OnSuccess, DownloadFileAction OnFail) {
		StartCoroutine(_DownloadFile(url, path, OnSuccess, OnFail));
	}

    /// <summary>
    /// Both callbacks receive only the file name from path, not the full path, and are invoked
    /// without a null check.
    /// </summary>
    IEnumerator _DownloadFile(string url, string path, DownloadFileAction OnSuccess, DownloadFileAction OnFail) {
        string filename = Path.GetFileName(path);

        Debug.Log("Download Started: " + filename);

        WWW www = new WWW(url);
        yield return www;

        // Success needs no request error, non-null bytes and a completed write; the write runs
        // only if the first two pass, and any failure calls OnFail.
        if (string.IsNullOrEmpty(www.error) && www.bytes != null && WriteAllBytes(path, www.bytes)) {
            Debug.Log("Download Completed: " + filename);

            OnSuccess(filename);
        }
        else {
            Debug.Log("Download Failed: " + filename);

            OnFail(filename);
        }
    }

    /// <summary>
    /// Creates the parent directory when path has one. Access and IO errors return false, and any
    /// other exception propagates.
    /// </summary>
    bool WriteAllBytes(string path, byte[] bytes) {
        string dir = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(dir)) {
            string fulldir = FileUtils.GetFullPath(dir);
            if (!Directory.Exists(fulldir)) {
                Directory.CreateDirectory(fulldir);
            }
        }
        
        try {
            File.WriteAllBytes(FileUtils.GetFullPath(path), bytes);
        }
        catch (System.UnauthorizedAccessException) {
            return false;
        }
        catch (IOException) {
            return false;
        }

        return true;
    }
}
