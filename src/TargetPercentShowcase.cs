/*
 * Draws a horizontal progress bar from quads built at runtime: a target bar up to a goal, and a
 * pulsing glow slice. It also sets a label with the remaining percent and a ribbon marking the
 * goal. Awake builds a bar-sized quad from the texture size and keeps its corner points and UVs in
 * shared arrays, which each SetPercentage call edits in place. Init picks a mode: in plain mode
 * the glow fills from the bar start to the current value; in bamboo mode the target bar and ribbon
 * mark the goal and the glow covers the gap up to the current value. Percentages are fractions
 * from 0 to 1.
 */
using System;

using UnityEngine;

using UnityEngine.UI;

using Ixtefen;

using Vectrosity;

using Holoville.HOTween;

using I2.Loc;

using TMPro;


public class TargetPercentShowcase : MonoBehaviour {

	[Header("Materials")]
	public Material hpMaterial;

	
	[Header("Linked Objects")]
	public TextMeshPro label;
	public GameObject targetBar;
	public GameObject missBar;
	public GameObject glowBar;
	public Transform ribbon;

	/// <summary>
	/// Range for the random extra width added to the top corner of the edge at the current value,
	/// which makes that edge slant.
	/// </summary>
	private const float sliceOffsetMinX = 0.025f;
	private const float sliceOffsetMaxX = 0.075f;
	
	private Vector2 pivot = new Vector2(0.5f,0.5f);
	private Vector2 textureSize = new Vector2(589f, 28f);
	/// <summary>
	/// Share of the bar's width before the fill starts; it keeps its default 0 in this class, so
	/// the fill starts at the left edge.
	/// </summary>
	private float barOffset;
	private Vector2 size;

	private Vector3 ribbonSize;
	private Vector3 ribbonLocalPosition;
	
	private MeshFilter meshFilter;
	private MeshFilter glowMeshFilter;
	private MeshBuilder meshBuilder;
	private MeshBuilder glowMeshBuilder;
	private Vector3[] points;
	private Vector2[] uv;

	private Vector3 center;
	
	
	private void Awake()
	{
		meshFilter = targetBar.GetComponent<MeshFilter>();
		glowMeshFilter = glowBar.GetComponent<MeshFilter>();
		meshBuilder = new MeshBuilder();
		glowMeshBuilder = new MeshBuilder(); 
		
		// Bar size in local units: the texture's pixel size times the configured pixel-to-point
		// ratio.
		size = new Vector2(textureSize.x * iSlash.Config.pixelToPointRatio, textureSize.y * iSlash.Config.pixelToPointRatio);
		ribbonSize = ribbon.GetComponent<Renderer>().bounds.size;
		ribbonLocalPosition = ribbon.localPosition;

		// Bottom-left corner, so with the 0.5 pivot the quad is centred and x runs from -size.x/2
		// to +size.x/2; that is why UV x is later computed as x / size.x + 0.5.
		center = new Vector3(-size.x * pivot.x, -size.y * pivot.x, 0f);
		
		points = new Vector3[4];
		
		// Corners in the order bottom-left, top-left, top-right, bottom-right, matched one-to-one
		// by uv; indices 2 and 3 form the right edge that SetPercentage moves.
		points[0] = center;
		points[1] = new Vector3(center.x, center.y + size.y, 0f);
		points[2] = new Vector3(center.x + size.x, center.y + size.y, 0f);
		points[3] = new Vector3(center.x + size.x, center.y, 0f);

		uv = new Vector2[] {
			Vector2.zero,                              
			new Vector2(0f, 1f),                       
			new Vector2(1f, 1f),                       
			new Vector2(1f, 0f)
		};

		// The initial target bar mesh covers the whole bar until SetPercentage rewrites its
		// vertices and UVs.
		UpdateShape(meshBuilder);
		meshFilter.sharedMesh = meshBuilder.CreateMesh();
	}
	
	public void Init(float currentPercent, float targetPercent, bool isBambooBar) {
		SetText(currentPercent, targetPercent);

		Material glowEffectMaterial = glowBar.GetComponent<Renderer>().material;
		Color tweenColor;

		// Plain mode hides the target bar and fades a white glow from transparent up to 35% alpha;
		// bamboo mode shows the ribbon at the target and pulses a gold glow between full and 65%
		// alpha.
		if (!isBambooBar) {
			glowEffectMaterial.color = new Color(1f, 1f, 1f, 0f);
			tweenColor = new Color(1f, 1f, 1f, 0.35f);

			targetBar.SetActive(false);
			SetPercentage (currentPercent);
		}
		else {
			glowEffectMaterial.color = new Color(1f, 0.84705883f, 0f, 1f);
			tweenColor = new Color(1f, 0.84705883f, 0f, 0.65f);

			ribbon.gameObject.SetActive(true);
			ribbonLocalPosition.x = GetRibbonX(targetPercent);
			ribbon.localPosition = ribbonLocalPosition;

			SetPercentage(currentPercent, targetPercent);
		}

		// The colour tween loops forever, going back and forth over 0.5 seconds per leg.
		HOTween.To(glowEffectMaterial, 0.5f, new TweenParms().Prop("color", tweenColor).Loops(-1, LoopType.Yoyo));
	}

	private void SetText(float currentPercent, float targetPercent) {
		float p = currentPercent - targetPercent;

		// Shows the gap in whole percent, truncated and never below 1; current 0.734 and target
		// 0.7 give 3, and a gap of 0.005 shows 1.
		label.text = string.Format(LocalizationManager.GetTermTranslation("GAME_HELPER/SAVE_ME/ONLY_X_LEFT" ), Mathf.Max((int)(p * 100f), 1).ToString());
	}
	
	private void SetPercentage(float currentPercentage, float targetPercentage) {	
		// Forces a gap of at least 0.01, so the glow slice never has zero width or sits left of
		// the target.
		if (currentPercentage - targetPercentage < 0.01f) {
			currentPercentage = targetPercentage + 0.01f;
		}

		float sliceOffsetX = UnityEngine.Random.Range(sliceOffsetMinX, sliceOffsetMaxX);
		
		// Places the slanted edge at the current value: the bottom sits at the value, the top is
		// shifted right by the random offset, and both are capped by the right edge and kept at or
		// after the fill start. With a 10-unit bar, current 0.5 and offset 0.05, the bottom is at
		// x 0 and the top at 0.05, giving UV x 0.5 and 0.505.
		float rightX = center.x + size.x * (barOffset + (1f - barOffset) * currentPercentage);
		float leftX = Mathf.Min(rightX, points[3].x);
		rightX = Mathf.Min(rightX + sliceOffsetX, points[2].x);
		leftX = Mathf.Max(leftX, center.x + size.x * barOffset);
		
		points[2].x = rightX;
		points[3].x = leftX;
		uv[2].x = rightX / size.x + 0.5f;
		uv[3].x = leftX / size.x + 0.5f;
		
		// The slanted edge is saved as the glow slice's right side before the arrays are reused
		// for the target.
		Vector3 pointRight = points[2];
		Vector3 pointLeft = points[3];
		Vector2 uvRight = uv[2];
		Vector2 uvLeft = uv[3];
		
		// Moves the right edge to the target as a straight edge, since no offset is added; target
		// 0.3 in the example puts both corners at x -2.
		rightX = center.x + size.x * (barOffset + (1f - barOffset) * targetPercentage);
		leftX = Mathf.Max(Mathf.Min(rightX, points[3].x),
		                  center.x + size.x * barOffset);
		
		points[2].x = rightX;
		points[3].x = leftX;
		uv[2].x = rightX / size.x + 0.5f;
		uv[3].x = leftX / size.x + 0.5f;
		
		// Mesh for target bar
		meshFilter.mesh.vertices = points;
		meshFilter.mesh.uv = uv;
		
		// Mesh for glow slice
		glowMeshBuilder.Clear();
		
		// The glow quad spans from the target edge to the slanted current edge: x -2 to 0 at the
		// bottom and -2 to 0.05 at the top in the example.
		MeshTools.BuildQuad(glowMeshBuilder,
		                    points[3], points[2], pointRight, pointLeft,
		                    uv[3], uv[2], uvRight, uvLeft);
		
		glowMeshFilter.mesh = glowMeshBuilder.CreateMesh();
	}
	
	private void SetPercentage(float currentPercentage) {	
		float sliceOffsetX = UnityEngine.Random.Range(sliceOffsetMinX, sliceOffsetMaxX);
		
		// Builds the same slanted edge, but the glow quad then runs from the bar's left edge to
		// it; the target bar mesh is updated too, though Init hides that bar in this mode.
		float rightX = center.x + size.x * (barOffset + (1f - barOffset) * currentPercentage);
		float leftX = Mathf.Min(rightX, points[3].x);
		rightX = Mathf.Min(rightX + sliceOffsetX, points[2].x);
		leftX = Mathf.Max(leftX, center.x + size.x * barOffset);
		
		points[2].x = rightX;
		points[3].x = leftX;
		uv[2].x = rightX / size.x + 0.5f;
		uv[3].x = leftX / size.x + 0.5f;
		
		// Mesh for target bar
		meshFilter.mesh.vertices = points;
		meshFilter.mesh.uv = uv;
		
		// Mesh for glow slice
		glowMeshBuilder.Clear();
		
		MeshTools.BuildQuad(glowMeshBuilder,
		                    points[0], points[1], points[2], points[3],
		                    uv[0], uv[1], uv[2], uv[3]);
		
		glowMeshFilter.mesh = glowMeshBuilder.CreateMesh();
	}
	
	private void UpdateShape(MeshBuilder meshBuilder) {
		MeshTools.BuildQuad(meshBuilder,
		                    points[0], points[1], points[2], points[3],
		                    uv[0], uv[1], uv[2], uv[3]);
	}

	/// <summary>
	/// Centres the ribbon so its right edge lands on the percentage point, clamped so its left edge
	/// stays inside the bar. With a 10-unit bar and a 1-unit ribbon, 0.3 gives -2.5 and 0.02 is
	/// clamped to -4.5; unlike the bar, this ignores barOffset.
	/// </summary>
	private float GetRibbonX(float percentage) {
		float halfSizeX = size.x * 0.5f;
		float halfRibbonX = ribbonSize.x * 0.5f;

		return Mathf.Max(size.x * percentage - halfSizeX - halfRibbonX, - halfSizeX + halfRibbonX);
	}
}
