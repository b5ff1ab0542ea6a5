/*
 * Fills the about popup's name and "version (build)" labels on Awake, and points its scroller at
 * the main camera when Init runs.
 */
using UnityEngine;

public class AboutContent : PopupContent {
	[Header("Linked Objects")]
	public Scroller scroller;
	public TMPro.TextMeshPro labelAppName;
	public TMPro.TextMeshPro labelVersion;

	public void Init() {
        scroller.SetScrollCamera(Camera.main);
		scroller.contentSize = 12f;
	}

    private void Awake()
    {
        this.labelAppName.text = BundleInfo.productName;
        this.labelVersion.text = BundleInfo.version + " (" + BundleInfo.buildNumber + ")";
    }
}
