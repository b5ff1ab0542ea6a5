using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Facebook.Unity;
using iSlash;
using Ixtefen;

/// <summary>
/// A friend's Facebook profile picture. Pictures are kept on disk under
/// Config.profilePictureCachePath for Config.profilePictureExpireDays; otherwise the picture's
/// address is asked from Facebook while the player is logged in, and the picture downloaded. Until
/// one arrives the avatar shows nothing.
/// </summary>
public class PlayerAvatar : MonoBehaviour {

	public SpriteRenderer picRenderer;

	private string facebookId;

	protected virtual void Awake() {
	}

	public virtual void Init(string aFacebookId, int width, int height) {
		Clear();
		facebookId = aFacebookId;
		if (string.IsNullOrEmpty(facebookId)) {
			return;
		}

		string path = Path.Combine(FileUtils.GetFullPath(Config.profilePictureCachePath), facebookId + "_" + width + "x" + height + ".png");
		if (File.Exists(path) && (DateTime.Now - File.GetLastWriteTime(path)).TotalDays < Config.profilePictureExpireDays && ShowPicture(File.ReadAllBytes(path))) {
			return;
		}

		if (!FB.IsLoggedIn) {
			return;
		}
		string requestedId = facebookId;
		FB.API("/" + facebookId + "/picture?redirect=false&width=" + width + "&height=" + height, HttpMethod.GET, (IGraphResult result) => {
			// The avatar may have been destroyed or given another friend meanwhile.
			if (!string.IsNullOrEmpty(result.Error) || this == null || facebookId != requestedId) {
				return;
			}
			IDictionary<string, object> data = result.ResultDictionary["data"] as IDictionary<string, object>;
			StartCoroutine(DownloadPicture(data["url"] as string, path, requestedId));
		});
	}

	private IEnumerator DownloadPicture(string url, string path, string requestedId) {
		WWW www = new WWW(url);
		yield return www;
		if (!string.IsNullOrEmpty(www.error)) {
			yield break;
		}
		File.WriteAllBytes(path, www.bytes);
		if (facebookId == requestedId) {
			ShowPicture(www.bytes);
		}
	}

	private bool ShowPicture(byte[] bytes) {
		Texture2D texture = new Texture2D(2, 2);
		if (!texture.LoadImage(bytes)) {
			return false;
		}
		SetProfilePicture(Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f)));
		return true;
	}

	/// <summary>Shows the given picture, such as the tick of a passed roadblock slot.</summary>
	public void Init(Sprite sprite) {
		facebookId = null;
		SetProfilePicture(sprite);
	}

	public virtual void Clear() {
		facebookId = null;
		picRenderer.sprite = null;
	}

	protected virtual void SetProfilePicture(Sprite sprite) {
		picRenderer.sprite = sprite;
	}
}
