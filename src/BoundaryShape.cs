/*
 * Builds and manages the sliceable level shape: it loads the outline and materials from level data
 * and bakes a border, decals and object paths into one texture. It then cuts the outline on each
 * slice, spawning a falling RemovedShape and moving or kicking decoratives that sit on or across
 * the removed part. When history is enabled, each cut is recorded so GetBackRemovedPiece can
 * replay the last removed piece as an animated RegeneratedShape. The shape's state is finalised in
 * OnRegenaretionAnimDidFinish. Init must run before any other call, and Reset, raised by the game
 * reset event, restores the original outline.
 */
using UnityEngine;
using System.Collections.Generic;
using Vectrosity;
using Ixtefen;
using Holoville.HOTween;
using iSlash;

public class BoundaryShape : DynamicShape
{
	// global
	public static ShapeColliderType shapeColliderType = ShapeColliderType.MeshCollider;
	/// <summary>
	/// Collider kind handed to each RemovedShape created in CreateSlice.
	/// </summary>
	public static ShapeColliderType removedShapeColliderType = ShapeColliderType.MeshCollider;

	// instance
	private const int PATH_NUMBER_OF_SEGMENT_PER_UNIT = 10;
	private const float OBJECT_PATH_WIDTH = 12;
	/// <summary>
	/// Largest yaw in degrees that Rotate applies, reached at ratio 1.
	/// </summary>
	private const float MAX_ROTATE_ANGLE = 7.5f;

	// public
	public float frontZ { get { return -(_meshCreator.settings.upperHeight + _meshCreator.settings.bevelHeight + _meshCreator.settings.baseHeight) * transform.localScale.z; } }
	/// <summary>
	/// Fraction of the starting area still left; the areas are only set in non-demo Init, so read
	/// it only after that.
	/// </summary>
	public float areaPercentage { get { return _currentArea / _originalArea; } }
	public float currentArea { get { return _currentArea; } }
	public float distanceFromCamera { get { return _distanceFromCamera; } }
	public Bounds bounds { get { return _meshRenderer.bounds; } }
	public float originalArea { get { return _originalArea; } }
	public List<Decal> decals { get { return _decals; } }
	public List<DecorativeObject> decoratives { get { return _decoratives; } }
	public MeshCreatorSettings meshSettings { get { return _meshSettings; } }

	public Transform starContainer { get { return _starContainer; } }
	public Transform obstacleContainer { get { return _obstacleContainer; } }
	public Transform ironEdgeContainer { get { return _ironEdgeContainer; } }
	public Transform decalContainer { get { return _decalContainer; } }
	public Transform decorativeContainer { get { return _decorativeContainer; } }
	public Transform fxContainer { get { return _fxContainer; } }

	// private
	private int removedShapeIndex;
	private float _distanceFromCamera;
	private List<Decal> _decals;
	private List<DecorativeObject> _decoratives;
	/// <summary>
	/// frontZ cached at Init; used as the depth for debug lines, decals and the regeneration
	/// effect.
	/// </summary>
	private float _frontZ;
	/// <summary>
	/// Outline as first loaded, kept for Reset and as the first history entry.
	/// </summary>
	private ShapePoint[] originalShapePoints;
	private GameController gameController;
	private AssetManager assetManager;
	/// <summary>
	/// Null until EnableHistory; while null, cuts are not recorded and get-back is refused.
	/// </summary>
	private BoundaryShapeHistory history;
	private float _originalArea;
	private float _currentArea;
	private MeshCreatorSettings _meshSettings;
	/// <summary>
	/// Non-null only while a get-back animation runs; this blocks a second get-back and is cleared
	/// when a new cut is made.
	/// </summary>
	private RegeneratedShape regenerated;
	private ShapeRegeneraionFx regFx;
	private Transform _starContainer;
	private Transform _obstacleContainer;
	private Transform _ironEdgeContainer;
	private Transform _decalContainer;
	private Transform _decorativeContainer;
	private Transform _fxContainer;
	/// <summary>
	/// Static, so the path end cap is registered once for the whole run, tinted with the decalColor
	/// of the first level that registers it.
	/// </summary>
	private static bool isLineCapInit;

	[System.NonSerialized]
	public bool isDebugMode;
	private LevelData levelData;
	/// <summary>
	/// Snapshot held between GetBackRemovedPiece and the end of its animation, when it is loaded
	/// again.
	/// </summary>
	private MeshCreator.MeshSnapShot lastSnapShot;

	public void Init(GameController controller, AssetManager anAssetManager, LevelData aLevelData, bool isDemo = false)
	{
		gameController = controller;
		assetManager = anAssetManager;
		levelData = aLevelData;

		// Reads the level data, builds the mesh and child containers, and in play mode also bakes
		// the path texture, adds the collider and sets the slicing buffers and area. Demo mode
		// skips all of those steps.
		LevelShapeData shapeData = levelData.shape;
		ShapeSettingsData shapeSettingsData = shapeData.settings;
		_meshSettings = shapeData.meshSettings;

		List<LevelShapePointData> pointDataList = shapeData.points;
		ShapePoint[] points = new ShapePoint[pointDataList.Count];
		for (int i = 0; i < pointDataList.Count; i++)
		{
			Vector2 point = pointDataList[i].point;
			// The loop index is stored as each point's index, so the points stay numbered in
			// level-data order.
			points[i] = new ShapePoint (point.x, point.y, pointDataList[i].type, i);
		}

		// Only the array is copied before the mesh is built, so later reassignment of _shapePoints
		// never replaces this saved outline.
		originalShapePoints = (ShapePoint[])points.Clone();

		Texture texture = null;
		var currentQuality = QualityManager.qualitySettings;
		// A non-High quality level picks the "-Low" variant of each material name, e.g. "Rock"
		// becomes "Rock-Low".
		var materialSuffix = currentQuality.materialQuality == QualityManager.QualityLevel.High ? "" : "-Low";
		var shapeMaterial = anAssetManager.GetMaterial(shapeSettingsData.materialName + materialSuffix);
		Material[] materials = new Material[3];

		if (!isDemo)
		{
			texture = Resources.Load<Texture>("Textures/" + shapeSettingsData.textureName);
			// Slot 2 keeps the raw level texture. Slot 0 gets the baked texture with paths later
			// on, and slot 1 is the inside material.
			Material topMaterial = Instantiate(shapeMaterial);
			topMaterial.mainTexture = texture;

			materials[0] = Instantiate(shapeMaterial);
			materials[1] = anAssetManager.GetMaterial(shapeSettingsData.insideMaterialName + materialSuffix);
			materials[2] = topMaterial;
		}
		else
		{
			// Demo mode uses one menu material for all three slots and leaves texture null, which
			// is fine because no texture is baked in this mode.
			materials[0] = materials[1] = materials[2] = anAssetManager.GetMaterial(shapeSettingsData.menuMaterialName + materialSuffix);
		}

		// The mesh must exist before the texture is baked, because RenderMesh reads its texture
		// scale and offset.
		Init(points, materials, _meshSettings);

		var starContainerObj = new GameObject("Stars");
		starContainerObj.layer = gameObject.layer;
		_starContainer = starContainerObj.transform;
		_starContainer.parent = transform;
		_starContainer.localPosition = Vector3.zero;

		var obstacleContainerObj = new GameObject("Obstacles");
		obstacleContainerObj.layer = gameObject.layer;
		_obstacleContainer = obstacleContainerObj.transform;
		_obstacleContainer.parent = transform;
		_obstacleContainer.localPosition = Vector3.zero;

		var ironEdgeContainerObj = new GameObject("Iron Edges");
		ironEdgeContainerObj.layer = gameObject.layer;
		_ironEdgeContainer = ironEdgeContainerObj.transform;
		_ironEdgeContainer.parent = transform;
		_ironEdgeContainer.localPosition = Vector3.zero;

		var fxContainerObj = new GameObject("Fx");
		fxContainerObj.layer = gameObject.layer;
		_fxContainer = fxContainerObj.transform;
		_fxContainer.parent = transform;
		_fxContainer.localPosition = Vector3.zero;

		if (!isDemo)
		{
			if (!isLineCapInit)
			{
				isLineCapInit = true;

				Material capMaterial = Instantiate(anAssetManager.GetMaterial("Shape Path Cap"));
				capMaterial.SetColor("_Color", shapeSettingsData.decalColor);
				VectorLine.SetEndCap("ShapePathEndCap", EndCap.Mirror, capMaterial, anAssetManager.GetTexture2D("Shape Path Cap"));
			}

			Material pathMaterial = Instantiate(anAssetManager.GetMaterial("Shape Path"));
			pathMaterial.SetColor("_Color", shapeSettingsData.decalColor);
			materials[0].mainTexture = CreateTextureWithPaths(texture, pathMaterial);

			AddCollider (shapeColliderType, _meshFilter.sharedMesh);
			SetDecoratives();

			// Buffers get 25% headroom over the point count, e.g. 40 points give a capacity of 50,
			// so a few cut points can be added without growing them.
			int listLength = (int)(points.Length * 1.25f);
			tmpSlicePoints1 = new List<ShapePoint>(listLength);
			tmpSlicePoints2 = new List<ShapePoint>(listLength);
			tmpDistances = new List<float>(listLength);

			_originalArea = _currentArea = Math.ShapeArea(points);
			// Distance along z between the camera and the front face; both values are taken once
			// here.
			_distanceFromCamera = Mathf.Abs(GameController.cameraPerspective.transform.position.z - frontZ);
			_frontZ = frontZ;
		}
	}

	/// <summary>
	/// Composites the level texture with border, decals and saw or obstacle paths into a new
	/// Texture2D of the same size. Later layers are drawn over earlier ones.
	/// </summary>
	Texture CreateTextureWithPaths(Texture mainTexture, Material pathMaterial)
	{
		int width = mainTexture.width;
		int height = mainTexture.height;

		RenderTexture rTex = RenderTexture.GetTemporary(width, height);
		RenderTexture.active = rTex;

		// Clears the temporary target so no leftover pixels from the pooled texture show through.
		GL.Clear(false, true, Color.black);
		GL.PushMatrix();
		// The bottom/top arguments are swapped (height, 0), which flips the vertical axis for the
		// base texture blit.
		GL.LoadPixelMatrix(0, width, height, 0);
		Graphics.DrawTexture(new Rect(0, 0, width, height), mainTexture);
		GL.PopMatrix();

		LevelShapeData shapeData = levelData.shape;
		
		#region borders
		LevelBorderData borderData = shapeData.border;

		// An id of -1 means the level has no border.
		if (borderData != null && borderData.id != -1)
		{
			RenderBorder(borderData);
		}
		#endregion borders
		
		#region decals
		{
			List<LevelDecalData> decals = shapeData.decals;

			if (decals != null && decals.Count > 0)
			{
				DataManager dataManager = DataManager.Instance;
				Material decalMaterial = assetManager.GetMaterial("Shape Decal");

				foreach (LevelDecalData decal in shapeData.decals)
				{
					// Decal ids index straight into the DataManager table. A missing texture file
					// skips that decal silently.
					DecalData decalData = dataManager.shapeDecals[decal.id];
					Texture2D texture = Resources.Load<Texture2D>("Decals/" + decalData.textureFilename);
					
					if (texture != null)
					{
						Material material = new Material(decalMaterial);
						material.mainTexture = texture;

						RenderDecal(material, decal.position, decal.scale, decal.rotation, width, height);
						// Safe to unload straight away because the decal has already been drawn
						// into the active render target.
						Resources.UnloadAsset(texture);
					}
				}
			}
		}
		#endregion decals

		#region paths

		foreach (LevelStarData starData in levelData.stars)
		{
			// Only saw stars have their path baked; other star types are ignored here.
			if (starData.type == StarType.Saw)
			{
				RenderPath(starData.pathData, pathMaterial, "ShapePathEndCap", OBJECT_PATH_WIDTH);
			}
		}

		foreach (LevelObstacleData obstacleData in levelData.obstacles)
		{
			PathData pathData = obstacleData.pathData;

			if (pathData.points.Count > 0)
			{
				RenderPath(pathData, pathMaterial, "ShapePathEndCap", OBJECT_PATH_WIDTH);
			}
		}

		#endregion paths

		Texture2D newTex = new Texture2D(width, height);
		// ReadPixels copies from the active RenderTexture, so it has to run before active is
		// cleared and the temporary texture is released.
		newTex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
		// Uploads the pixels without recalculating mipmaps.
		newTex.Apply(false);

		RenderTexture.active = null;
		RenderTexture.ReleaseTemporary(rTex);

		return newTex;
	}

	/// <summary>
	/// Builds the path as a temporary VectorLine, draws its mesh into the render target, then
	/// destroys the line object.
	/// </summary>
	void RenderPath(PathData pathData, Material material, string endCapName, float width)
	{
		var vectorLine = DrawPath(pathData, material, endCapName, width);
		GameObject lineObject = vectorLine.vectorObject;
		RenderMesh(vectorLine.mesh, lineObject.GetComponent<MeshRenderer>().materials, Vector2.zero, Vector2.one, 0);
		DestroyImmediate(lineObject);
	}

	/// <summary>
	/// Draws one decal quad, sized at 100 texture pixels per unit and centred on the origin, e.g.
	/// 256x128 pixels gives a 2.56x1.28 quad.
	/// </summary>
	void RenderDecal(Material material, Vector3 pos, Vector2 scale, float rotation, int shapeTextureWidth, int shapeTextureHeight)
	{
		Texture texture = material.mainTexture;
		Vector2 size = new Vector2(texture.width / 100f, texture.height / 100f);
		MeshBuilder meshBuilder = new MeshBuilder();

		Vector3 p1 = new Vector3(-size.x * .5f, -size.y * .5f, 0);
		Vector3 p2 = new Vector3(-size.x * .5f, size.y * .5f, 0);
		Vector3 p3 = new Vector3(size.x * .5f, +size.y * .5f, 0);
		Vector3 p4 = new Vector3(size.x * .5f, -size.y * .5f, 0);

		Vector2 uv1 = new Vector2(0, 0);
		Vector2 uv2 = new Vector2(0, 1);
		Vector2 uv3 = new Vector2(1, 1);
		Vector2 uv4 = new Vector2(1, 0);

		MeshTools.BuildQuad(meshBuilder, p1, p2, p3, p4, uv1, uv2, uv3, uv4);
		
		// The position becomes a fraction of the shape texture: with a 1024-pixel-wide shape
		// texture, pos.x 5.12 gives 5.12 / 10.24 = 0.5.
		RenderMesh(meshBuilder.CreateMesh(), new Material[] { material }, 
			new Vector2(pos.x / (shapeTextureWidth / 100f), pos.y / (shapeTextureHeight / 100f)), scale, rotation);
	}

	void RenderBorder(LevelBorderData borderData)
	{
		DataManager dataManager = DataManager.Instance;
		// The border entry is looked up by id; a null entry logs an error and draws nothing.
		DecalData borderDataFromManager = dataManager.shapeBorders[borderData.id];

		if (borderDataFromManager == null)
		{
			Debug.LogError("Decal Data not found!");
			return;
		}

		Texture2D texture = Resources.Load<Texture2D>("Borders/" + borderDataFromManager.textureFilename);
		
		if (texture == null)
		{
			Debug.LogError("Border Texture not found!");
			return;
		}

		Material decalMaterial = assetManager.GetMaterial("Shape Decal");
		Material material = new Material(decalMaterial);
		material.mainTexture = texture;

		int length = _shapePoints.Length;
		// One extra slot repeats the first point, so the border line runs back to its start.
		Vector3[] shapePoints3D = new Vector3[length + 1];

		for (int i = 0; i < length; i++)
		{
			shapePoints3D[i] = new Vector3(_shapePoints[i].x, _shapePoints[i].y, 0);
		}
		
		shapePoints3D[length] = shapePoints3D[0];
		// Draws a straight (non-spline) closed line with no material and no end cap; the border
		// material is given only to RenderMesh.
		VectorLine borderPath = DrawPath(shapePoints3D, null, null, borderData.size, false, true);
		RenderMesh(borderPath.mesh, new Material[] { material }, Vector2.zero, Vector2.one, 0, borderData.alpha);
		Resources.UnloadAsset(texture);
		DestroyImmediate(borderPath.vectorObject);
	}

	/// <summary>
	/// Draws each submesh as raw GL triangles in the 0..1 orthographic space. The mesh is moved by
	/// the mesh creator's texture offset plus offset, rotated by rotation degrees about z, and
	/// scaled by textureScale times scale.
	/// </summary>
	void RenderMesh(Mesh mesh, Material[] materials, Vector2 offset, Vector2 scale, float rotation, float alpha = 1)
	{
		GL.PushMatrix();
		GL.LoadIdentity();
    	GL.LoadOrtho();

    	// These two values are what line the baked layers up with the shape's texture mapping.
    	float textureScale = _meshCreator.textureScale;
		Vector2 viewOffset = _meshCreator.totalTextureOffset;

		viewOffset.x += offset.x;
		viewOffset.y += offset.y;

		Matrix4x4 matrix = Matrix4x4.TRS(new Vector3(viewOffset.x, viewOffset.y, 0.5f), 
			Quaternion.Euler(0, 0, rotation), 
			new Vector3(textureScale * scale.x, textureScale * scale.y, textureScale));
		GL.MultMatrix(matrix);

		Vector3[] vertices = mesh.vertices;
		Color[] meshColors = mesh.colors;
		Vector2[] uvs = mesh.uv;

		// Submesh i is drawn with materials[i], so materials needs at least subMeshCount entries.
		for (int i = 0; i < mesh.subMeshCount; i++)
		{
			materials[i].SetPass(0);
			// Each triangle index list is fed to GL.TRIANGLES, so the vertices are consumed three
			// at a time.
			GL.Begin(GL.TRIANGLES);

			int[] ts = mesh.GetTriangles(i);

			for (int j = 0; j < ts.Length; j++)
			{
				int t = ts[j];
				Vector3 vertex = vertices[t];
				Vector2 uv = uvs[t];

				// Colors are multiplied by alpha; when the mesh has fewer colors than the position
				// reached, white times alpha is used.
				GL.Color(j < meshColors.Length ? (meshColors[j] * alpha) : (Color.white * alpha));
				GL.TexCoord2(uv.x, uv.y);
				GL.Vertex3(vertex.x, vertex.y, vertex.z);
			}

			GL.End();
		}

		GL.PopMatrix();
	}
	
	protected override void Update()
	{
		// Draws the outline each frame in debug mode. The modulo closes the loop, so with 4 points
		// the last edge runs from point 3 back to 0.
		if (isDebugMode)
		{
			int index = 0;
			int length = _shapePoints.Length;

			for (int i = 0; i < length; i++)
			{
				index = (i + 1) % (length);
				Debug.DrawLine(new Vector3(_shapePoints[i].x, _shapePoints[i].y, _frontZ),
					new Vector3(_shapePoints[index].x, _shapePoints[index].y, _frontZ), Color.green);
			}
		}
	}

	public RemovedShape CreateSlice(Vector2 point1, Vector2 point2, ref ShapePoint[] shapePoints1, ref ShapePoint[] shapePoints2, 
		bool firstShapeRemaining, Vector3 splitForce, Vector3 splitTorque, Vector3 removedShapeOffset, Plane[] slicePlanes,
		bool usingFirstShape, bool firstShapeIsToTheRightOfCut)
	{
		// _shapePoints has to hold the remaining outline before CutShape, and the collider and
		// area are only rebuilt after it.
		_shapePoints = shapePoints1;
		CutShape(shapePoints1, shapePoints2, point1, point2, usingFirstShape, firstShapeIsToTheRightOfCut);
		UpdateCollider();
		_currentArea = Math.ShapeArea(_shapePoints);

		if (regenerated != null)
		{
			// A new cut ends any running get-back: its regenerated piece is destroyed and another
			// get-back is allowed.
			Destroy(regenerated.gameObject);
			regenerated = null;
		}

		GameObject removedObj = new GameObject("Shape_Removed_" + removedShapeIndex);
		RemovedShape removedShape = removedObj.AddComponent<RemovedShape>();

		removedShape.Init(shapePoints2, this, _meshSettings, _meshCreator, removedShapeColliderType);
		// The removed piece is offset first and then given impulse force and torque, so it flies
		// off from the cut.
		removedShape.transform.Translate(removedShapeOffset);
		removedShape.rigidbody.AddForce(splitForce, ForceMode.Impulse);
		removedShape.rigidbody.AddTorque(splitTorque, ForceMode.Impulse);

		removedShapeIndex++;
		// Runs after the RemovedShape exists, so slow-moving decoratives can be parented to it.
		SliceObjectsOnShape(point1, point2, shapePoints2, removedShape, splitForce, splitTorque, removedShapeOffset, slicePlanes);

		if (history != null)
		{
			// The stored boundary outline comes with the mesh snapshot taken right after this cut.
			history.AddBoundaryShapeHistory(shapePoints1, _meshCreator.GetSnapShot());
			// The history pairs each boundary outline with the removed piece and the cut line that
			// produced it.
			history.AddRemovedShapeHistory(shapePoints2, point1, point2, firstShapeRemaining, firstShapeIsToTheRightOfCut);
		}

		return removedShape;
	}

	public bool MeshDoesAllowCut(Vector3 slashPoint1, Vector3 slashPoint2, bool usingFirstShape, bool firstShapeIsToTheRightOfCut)
	{
		return _meshCreator.DoesAllowCut(slashPoint1, slashPoint2, usingFirstShape, firstShapeIsToTheRightOfCut);
	}

	/// <summary>
	/// Decides what happens to each decorative after a cut: crossed by the cut, it is kicked away;
	/// lying inside the removed outline, it moves with the offset.
	/// </summary>
	void SliceObjectsOnShape(Vector2 slicePoint1, Vector2 slicePoint2, ShapePoint[] removedShapePoint, RemovedShape removedShape, 
		Vector3 baseForce, Vector3 baseTorque, Vector3 removedShapeOffset, Plane[] slicePlanes)
	{
		#region decoratives
		
		if (_decoratives != null && _decoratives.Count > 0)
		{
			float forceMagnitude = baseForce.magnitude;
			DecorativeObject decorative;
			GameObject decorativeIron;
			bool sliced;

			for (int i = 0; i < _decoratives.Count; i++)
			{
				decorative = _decoratives[i];
				// decorativeIron is set only for some sliced decoratives and is checked as a Unity
				// object before use.
				sliced = decorative.Slice(slicePoint1, slicePoint2, slicePlanes, out decorativeIron);

				if (sliced)
				{
					decorative.transform.Translate(removedShapeOffset);
					decorative.Kick(baseForce * Random.Range(1.1f, 1.25f), baseTorque * Random.Range(1, 1.2f));

					if (decorativeIron)
					{
						decorativeIron.transform.Translate(removedShapeOffset);
						// The freed iron part gets a ShapeRemover, a box collider and a rigidbody,
						// then impulses whose torque is scaled down to 15–20% of the base torque.
						decorativeIron.AddComponent<ShapeRemover>();
						decorativeIron.AddComponent<BoxCollider>();
						Rigidbody ironBody = decorativeIron.AddComponent<Rigidbody>();
						ironBody.AddForce(baseForce * Random.Range(1f, 1.25f), ForceMode.Impulse);
						ironBody.AddTorque(baseTorque * Random.Range(0.15f, 0.2f), ForceMode.Impulse);
					}

					// Steps back so this index is read again. The loop only moves past this
					// decorative if it left _decoratives during the calls above, for example
					// through DetachObject.
					i--;
				}
				else if (Math.PointInPolygon(decorative.transform.position, removedShapePoint))
				{
					decorative.transform.Translate(removedShapeOffset);

					// A force magnitude above 6 kicks the decorative loose. A weaker cut parents
					// it to the removed piece and detaches it, so it falls with that piece.
					if (forceMagnitude > 6)
					{
						decorative.Kick(baseForce * Random.Range(1.1f, 1.25f), baseTorque * Random.Range(1, 1.2f));
					}
					else
					{
						decorative.transform.parent = removedShape.transform;
						decorative.Detach();
					}

					i--;
				}
			}
		}

		#endregion decoratives
	}

	VectorLine DrawPath(PathData pathData, Material material, string endCapName, float width)
	{
		List<Vector3> pointsData = pathData.points;
		bool isPathClosed = pathData.closed;
		// For a closed path the last stored point is left out, and closing the line is left to the
		// closed flag.
		int length = isPathClosed ? pointsData.Count - 1 : pointsData.Count;
		Vector3[] points = new Vector3[length];

		for (int i = 0; i < length; i++)
		{
			points[i] = new Vector3(pointsData[i].x, pointsData[i].y, 0);
		}

		return DrawPath(points, material, endCapName, width, pathData.spline, isPathClosed);
	}

	/// <summary>
	/// Builds and draws a VectorLine. With isSplide set, the points become a spline with
	/// PATH_NUMBER_OF_SEGMENT_PER_UNIT segments per unit of length, counting the closing edge when
	/// closed.
	/// </summary>
	VectorLine DrawPath(Vector3[] points, Material material, string endCapName, float width, bool isSplide, bool closed)
	{
		VectorLine line = null;

		if (isSplide)
		{
			float lineLength = Math.LineLength(points);

			if (closed)
			{
				lineLength += Vector3.Distance(points[0], points[points.Length - 1]);
			}

			int segmentCount = (int)(lineLength * PATH_NUMBER_OF_SEGMENT_PER_UNIT);
			// A spline line needs segmentCount + 1 points; MakeSpline fills them.
			line = new VectorLine(name, new Vector3[segmentCount + 1], material, width, LineType.Continuous, Joins.Weld);
			line.MakeSpline(points, segmentCount, closed);
		}
		else
		{
			line = new VectorLine(name, points, material, width, LineType.Continuous, Joins.Weld);
		}

		line.AddNormals();
		line.continuousTexture = true;

		// End caps are set only on open lines that have a named cap.
		if (!closed && !string.IsNullOrEmpty(endCapName))
		{
			line.endCap = endCapName;
		}

		line.Draw3D();

		return line;
	}

	#region decoratives

	private void SetDecoratives()
	{
	}

	private DecorativeObject AddDecorative(GameObject prefab, Vector2 position, Quaternion rotation)
	{
		GameObject obj = Instantiate(prefab); 
		DecorativeObject decorative = obj.GetComponent<DecorativeObject>();
		AddDecorative(decorative, position, rotation);
		return decorative;
	}

	private void AddDecorative(DecorativeObject decorative, Vector2 position, Quaternion rotation)
	{
		// Containers and lists are created on first use. Their capacity of 3 is only a starting
		// size.
		if (_decorativeContainer == null)
		{
			GameObject decorativeContainerObj = new GameObject("Decoratives");
			decorativeContainerObj.layer = gameObject.layer;
			_decorativeContainer = decorativeContainerObj.transform;
			_decorativeContainer.parent = transform;
		}

		if (_decoratives == null)
		{
			_decoratives = new List<DecorativeObject>(3);
		}

		// Init is passed null as its first argument, with this shape and its transform as the
		// owner.
		decorative.Init(null, this, transform, position, rotation);
		_decoratives.Add(decorative);
		GameObject obj = decorative.gameObject;
		obj.layer = _decorativeContainer.gameObject.layer;
		obj.transform.parent = _decorativeContainer;
	}
	
	private void RemoveDecorative(DecorativeObject decorative)
	{
		// A destroyed Unity object tests as false, so it is not destroyed twice; the list entry is
		// removed either way.
		if (decorative.gameObject)
		{
			Destroy(decorative.gameObject);
		}

		_decoratives.Remove(decorative);
	}

	private void RemoveAllDecoratives()
	{
		if (_decoratives == null || _decoratives.Count == 0)
		{
			return;
		}
		
		foreach (DecorativeObject decorative in _decoratives)
		{
			Destroy(decorative.gameObject);
		}
		
		_decoratives.Clear();
	}

	/// <summary>
	/// Removes the decorative from tracking without destroying it, so later cuts and Reset no
	/// longer touch it.
	/// </summary>
	public void DetachObject(DecorativeObject decorative)
	{
		_decoratives.Remove(decorative);
	}

	#endregion decoratives

	#region decals

	private void SetDecals()
	{
	}

	private Decal AddDecal(GameObject prefab, Vector2 position)
	{
		GameObject obj = Instantiate(prefab); 
		Decal decal = obj.GetComponent<Decal>();
		AddDecal(decal, position);
		return decal;
	}

	private void AddDecal(Decal decal, Vector2 position)
	{
		if (_decalContainer == null)
		{
			GameObject decalContainerObj = new GameObject("Decals");
			decalContainerObj.layer = gameObject.layer;
			_decalContainer = decalContainerObj.transform;
			_decalContainer.parent = transform;
		}

		if (_decals == null)
		{
			_decals = new List<Decal>(3);
		}

		decal.boundaryShape = this;
		_decals.Add(decal);
		GameObject obj = decal.gameObject;

		obj.layer = _decalContainer.gameObject.layer;
		Transform tr = obj.transform;
		// The decal is placed Config.decalDistanceFromShape away from the front face, using the
		// frontZ cached in Init.
		tr.position = new Vector3(position.x, position.y, _frontZ - Config.decalDistanceFromShape);
		tr.parent = _decalContainer;
	}

	private void RemoveDecal(Decal decal)
	{
		if (decal.gameObject)
		{
			Destroy(decal.gameObject);
		}

		_decals.Remove(decal);
	}

	private void RemoveAllDecals()
	{
		if (_decals == null || _decals.Count == 0)
		{
			return;
		}
		
		foreach (Decal decal in _decals)
		{
			Destroy(decal.gameObject);
		}
		
		_decals.Clear();
	}

	public void DetachObject(Decal decal)
	{
		_decals.Remove(decal);
	}

	#endregion decals

	public void Shake(float magnitude, float time, UpdateType updateType = UpdateType.Update)
	{
		Vector3 position = Vector3.zero;
		// Each axis gets a random amount of 0.5–1 times magnitude with a random sign;
		// Random.Range(0, 2) returns 0 or 1. With magnitude .25, each axis moves 0.125 to 0.25
		// either way.
		position.x += magnitude * Random.Range(.5f, 1f) * (Random.Range(0, 2) == 0 ? 1 : -1);
		position.y += magnitude * Random.Range(.5f, 1f) * (Random.Range(0, 2) == 0 ? 1 : -1);

		HOTween.Shake(transform, time, new TweenParms().
			IntId(Config.tweenIdGame).
			Prop("position", position).
			UpdateType(updateType).
			OnComplete(OnShakeAnimDidFinish), .1f, .12f);
	}

	void OnShakeAnimDidFinish()
	{
		// The shake ends by putting the shape back at the world origin, not at the position it had
		// before.
		transform.position = Vector3.zero;
	}

	public void Rotate(float ratio)
	{
		// Yaw is proportional to ratio: 1 gives 7.5 degrees, -0.5 gives -3.75.
		transform.rotation = Quaternion.Euler(0, MAX_ROTATE_ANGLE * ratio, 0);
	}

	public void EnableHistory()
	{
		// Calling this again keeps the existing history rather than restarting it.
		if (history != null)
		{
			return;
		}

		history = new BoundaryShapeHistory(originalShapePoints, _meshCreator.GetSnapShot());
	}

	public bool IsReadyForGetBackPiece()
	{
		return !isHistoryEmpty() && regenerated == null;
	}

	public bool isHistoryEmpty()
	{
		// Returns true when there is no history, or when either the outline or the removed-piece
		// record is empty.
		return history == null || history.shapeHistoryCount == 0 || history.removedShapeHistoryCount == 0;
	}

	/// <summary>
	/// Undoes the last cut visually. It restores the earlier mesh snapshot and starts an animated
	/// RegeneratedShape of the removed outline. The collider waits until the animation ends, and
	/// false means nothing was restored.
	/// </summary>
	public bool GetBackRemovedPiece()
	{
		if (history == null || regenerated != null)
		{
			return false;
		}

		BoundaryShapeState shapeState;
		bool foundShapeState = history.BackInShapeHistory(out shapeState);
		RemovedShapeState removedShapeState;
		bool foundRemovedShapeState = history.BackInRemovedShapeHistory(out removedShapeState);

		// Goes ahead if either history step was found.
		if (!foundShapeState && !foundRemovedShapeState)
		{
			return false;
		}
		
		lastSnapShot = shapeState.meshSnapShot;
		_meshCreator.LoadSnapShot(lastSnapShot, false);

		Vector2 slashPoint1 = removedShapeState.slashPoint1;
		Vector2 slashPoint2 = removedShapeState.slashPoint2;
		ShapePoint[] removedShapePoints = removedShapeState.shapePoints;

		CutShape(_shapePoints, removedShapePoints, slashPoint1, slashPoint2, 
			removedShapeState.firstShapeRemaining, removedShapeState.firstShapeIsToTheRightOfCut);

		float distance = Vector2.Distance(slashPoint1, slashPoint2);
		float distanceX = Mathf.Abs(slashPoint1.x - slashPoint2.x);
		// Finds the direction at right angles to the slash. For example, (0,0)->(1,1) gives
		// acos(1/√2) = π/4, angle = π/4; the dx and dy signs match, so moveAngle = 3π/4, a
		// direction at right angles to (1,1).
		float angle = Mathf.PI / 2 - Mathf.Acos(distanceX / distance);
		float moveAngle = Mathf.Sign(slashPoint2.x - slashPoint1.x) == Mathf.Sign(slashPoint2.y - slashPoint1.y) ? Mathf.PI - angle : angle;
		float moveSpeed = .35f;
		Vector2 middlePoint = new Vector2((slashPoint1.x + slashPoint2.x) * .5f, (slashPoint1.y + slashPoint2.y) * .5f);
		Vector2 vector = new Vector2(Mathf.Cos(moveAngle) * moveSpeed, Mathf.Sin(moveAngle) * moveSpeed);

		// If a 0.35 step from the slash midpoint lands inside the remaining outline, the direction
		// is flipped by π so the piece moves away from the shape.
		if (Math.PointInPolygon(middlePoint + vector, _shapePoints))
		{
			moveAngle += Mathf.PI;
			vector.x = Mathf.Cos(moveAngle) * moveSpeed;
			vector.y = Mathf.Sin(moveAngle) * moveSpeed;
		}

		GameObject regenerationObj = new GameObject("Regenerated Shape");
		regenerated = regenerationObj.AddComponent<RegeneratedShape>();
		regenerated.Init(removedShapePoints, this, _meshSettings, _meshCreator);
		// The string names the method called back when the animation ends.
		regenerated.StartAnimation(vector, "OnRegenaretionAnimDidFinish");
		ShowRegenerationAnim(new Vector3(slashPoint1.x, slashPoint1.y, _frontZ - .2f), 
			new Vector3(slashPoint2.x, slashPoint2.y, _frontZ - .2f));

		// The stored outline from before the cut is applied last, after CutShape and the animation
		// setup have used the current points.
		_shapePoints = shapeState.shapePoints;
		_currentArea = Math.ShapeArea(_shapePoints);

		return true;
	}

	void OnRegenaretionAnimDidFinish()
	{
		// Loads the same snapshot again, now with the flag set to true, then rebuilds the collider
		// and clears regenerated so get-back is allowed again.
		_meshCreator.LoadSnapShot(lastSnapShot, true);
		lastSnapShot = null;
		
		UpdateCollider();
		gameController.Shake(.25f, .15f);
		regenerated = null;
	}

	void ShowRegenerationAnim(Vector3 point1, Vector3 point2)
	{
		if (regFx == null)
		{
			// The effect object is created on first use under the Fx container and reused for
			// later get-backs.
			Transform regFxObj = Instantiate(assetManager.GetGameObject("Shape Regeneration Fx")).transform;
			regFxObj.parent = fxContainer;
			regFxObj.localPosition = Vector3.zero;
			regFxObj.localRotation = Quaternion.identity;
			
			regFx = regFxObj.GetComponent<ShapeRegeneraionFx>();
		}

		regFx.Play(point1, point2);
	}

	/// <summary>
	/// Handler for EventManager.OnGameReset. It clears removed-piece naming, area, decoratives and
	/// decals, rebuilds mesh and collider from the original outline, and empties the history.
	/// </summary>
	void Reset()
	{
		removedShapeIndex = 0;
		_currentArea = _originalArea;
		RemoveAllDecoratives();
		RemoveAllDecals();

		// _shapePoints gets a separate array, so later reassignments or writes through it leave
		// originalShapePoints intact.
		_shapePoints = (ShapePoint[])originalShapePoints.Clone();
		CreateShape(originalShapePoints);
		UpdateCollider();
		
		SetDecoratives();
		SetDecals();

		if (history != null)
		{
			history.Reset();
		}
	}

	protected void OnEnable()
	{
		EventManager.OnGameReset += Reset;
	}

	/// <summary>
	/// Unsubscribing in both OnDisable and OnDestroy is harmless, because removing a handler that
	/// is not subscribed does nothing.
	/// </summary>
	protected void OnDisable()
	{
		UnregisterEvents();
	}

	protected void OnDestroy()
	{
		UnregisterEvents();
	}

	protected void UnregisterEvents()
	{
		EventManager.OnGameReset -= Reset;
	}
}

public struct BoundaryShapeState
{
	public ShapePoint[] shapePoints;
	public MeshCreator.MeshSnapShot meshSnapShot;

	public BoundaryShapeState (ShapePoint[] shapePoints, MeshCreator.MeshSnapShot meshSnapShot)
	{
		// Copies the array so later changes to the caller's array do not alter this saved state;
		// the copy is shallow and a null array stays null.
		this.shapePoints = shapePoints != null ? (ShapePoint[])shapePoints.Clone() : null;
		this.meshSnapShot = meshSnapShot;
	}
}
