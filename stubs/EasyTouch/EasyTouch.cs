// Stands in for EasyTouch (the touch-gesture library): each frame it turns the touches the host
// feeds through UnityEngine.Input (Input.touches, else the left mouse button as finger 0) into
// these events: On_TouchStart when a finger goes down, On_TouchDown each later frame it stays down,
// On_TouchUp when it lifts (its touch ends, or it is no longer among the touches or held buttons); once a finger has moved more than DragDistance pixels, a touch that
// began on an object drags it (On_DragStart/On_Drag/On_DragEnd) and one that began on nothing swipes
// (On_SwipeStart/On_Swipe/On_SwipeEnd). Picking: the collider nearest along each touch camera's
// ScreenPointToRay (a plain ray test against Collider.bounds / Collider2D.bounds, on the layers the
// camera sees); the first camera that hits wins. The scenes need not hold one: the first
// subscription creates it on a DontDestroyOnLoad object; only one instance sends events.
using System.Collections.Generic;
using UnityEngine;

public class ECamera
{
	public Camera camera;

	public ECamera(Camera cam) { camera = cam; }
}

public class Gesture
{
	public int fingerIndex;
	public Vector2 position;
	public Vector2 startPosition;
	public Vector2 deltaPosition;
	/// <summary>The object under the finger when it went down.</summary>
	public GameObject pickedObject;

	/// <summary>The object under the finger now.</summary>
	public GameObject GetCurrentPickedObject() { return EasyTouch.Pick(position); }
}

public class EasyTouch : MonoBehaviour
{
	public delegate void GestureHandler(Gesture gesture);

	const float DragDistance = 10f;

	static EasyTouch instance;
	static readonly List<ECamera> cameras = new List<ECamera>();
	static GestureHandler touchStart, touchDown, touchUp, dragStart, drag, dragEnd, swipeStart, swipe, swipeEnd;

	public static event GestureHandler On_TouchStart { add { Ensure(); touchStart += value; } remove { touchStart -= value; } }
	public static event GestureHandler On_TouchDown { add { Ensure(); touchDown += value; } remove { touchDown -= value; } }
	public static event GestureHandler On_TouchUp { add { Ensure(); touchUp += value; } remove { touchUp -= value; } }
	public static event GestureHandler On_DragStart { add { Ensure(); dragStart += value; } remove { dragStart -= value; } }
	public static event GestureHandler On_Drag { add { Ensure(); drag += value; } remove { drag -= value; } }
	public static event GestureHandler On_DragEnd { add { Ensure(); dragEnd += value; } remove { dragEnd -= value; } }
	public static event GestureHandler On_SwipeStart { add { Ensure(); swipeStart += value; } remove { swipeStart -= value; } }
	public static event GestureHandler On_Swipe { add { Ensure(); swipe += value; } remove { swipe -= value; } }
	public static event GestureHandler On_SwipeEnd { add { Ensure(); swipeEnd += value; } remove { swipeEnd -= value; } }

	/// <summary>The cameras picking is done with (one list, shared by every instance).</summary>
	public List<ECamera> touchCameras { get { return LiveCameras(); } }

	class Finger { public Gesture gesture; public bool moving; }
	readonly Dictionary<int, Finger> fingers = new Dictionary<int, Finger>();

	static void Ensure()
	{
		if (instance != null) return;
		GameObject go = new GameObject("EasyTouch");
		go.AddComponent<EasyTouch>();
		DontDestroyOnLoad(go);
	}

	void Awake()
	{
		if (instance == null) instance = this;
	}

	/// <summary>Drops the cameras of unloaded scenes; with none left, the main camera.</summary>
	static List<ECamera> LiveCameras()
	{
		cameras.RemoveAll(c => c.camera == null);
		if (cameras.Count == 0 && Camera.main != null) AddCamera(Camera.main, false);
		return cameras;
	}

	public static void AddCamera(Camera cam, bool guiCam)
	{
		cameras.Add(new ECamera(cam));
	}

	public static GameObject GetCurrentPickedObject(int fingerIndex)
	{
		Finger f;
		return instance != null && instance.fingers.TryGetValue(fingerIndex, out f) ? Pick(f.gesture.position) : null;
	}

	void Update()
	{
		if (instance == null) instance = this;
		if (instance != this) return;
		var down = new Dictionary<int, Vector2>();
		var up = new Dictionary<int, Vector2>();
		if (Input.touchCount > 0)
		{
			for (int i = 0; i < Input.touchCount; i++)
			{
				Touch t = Input.GetTouch(i);
				bool ended = t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled;
				(ended ? up : down)[t.fingerId] = t.position;
			}
		}
		else if (Input.GetMouseButton(0)) down[0] = Input.mousePosition;

		foreach (var pair in down)
		{
			Finger f;
			if (!fingers.TryGetValue(pair.Key, out f))
			{
				var g = new Gesture { fingerIndex = pair.Key, position = pair.Value, startPosition = pair.Value };
				g.pickedObject = Pick(pair.Value);
				fingers[pair.Key] = new Finger { gesture = g };
				Raise(touchStart, g);
				continue;
			}
			Move(f, pair.Value);
			Raise(touchDown, f.gesture);
		}
		foreach (var pair in up)
			if (!fingers.ContainsKey(pair.Key) && !down.ContainsKey(pair.Key))
			{
				var g = new Gesture { fingerIndex = pair.Key, position = pair.Value, startPosition = pair.Value };
				g.pickedObject = Pick(pair.Value);
				fingers[pair.Key] = new Finger { gesture = g };
				Raise(touchStart, g);
			}
		foreach (int id in new List<int>(fingers.Keys))
		{
			if (down.ContainsKey(id)) continue;
			Finger f = fingers[id];
			Vector2 last;
			Move(f, up.TryGetValue(id, out last) ? last : f.gesture.position);
			fingers.Remove(id);
			Raise(touchUp, f.gesture);
			if (f.moving) Raise(f.gesture.pickedObject != null ? dragEnd : swipeEnd, f.gesture);
		}
	}

	void Move(Finger f, Vector2 position)
	{
		Gesture g = f.gesture;
		g.deltaPosition = position - g.position;
		g.position = position;
		if (!f.moving && (position - g.startPosition).magnitude > DragDistance)
		{
			f.moving = true;
			Raise(g.pickedObject != null ? dragStart : swipeStart, g);
		}
		else if (f.moving && g.deltaPosition != Vector2.zero)
			Raise(g.pickedObject != null ? drag : swipe, g);
	}

	static void Raise(GestureHandler handler, Gesture g)
	{
		if (handler != null) handler(g);
	}

	/// <summary>The object nearest along the first touch camera's ray that hits one.</summary>
	public static GameObject Pick(Vector2 screenPoint)
	{
		var bounds = new List<KeyValuePair<GameObject, Bounds>>();
		foreach (Collider c in FindObjectsOfType<Collider>())
			if (c.enabled) bounds.Add(new KeyValuePair<GameObject, Bounds>(c.gameObject, c.bounds));
		foreach (Collider2D c in FindObjectsOfType<Collider2D>())
			if (c.enabled) bounds.Add(new KeyValuePair<GameObject, Bounds>(c.gameObject, c.bounds));

		foreach (ECamera ec in LiveCameras().ToArray())
		{
			Camera cam = ec.camera;
			Ray ray = cam.ScreenPointToRay(screenPoint);
			GameObject best = null;
			float bestT = float.MaxValue;
			foreach (var b in bounds)
			{
				float t;
				if ((cam.cullingMask & (1 << b.Key.layer)) != 0 && Hit(ray, b.Value, out t) && t < bestT)
				{
					bestT = t;
					best = b.Key;
				}
			}
			if (best != null) return best;
		}
		return null;
	}

	/// <summary>Slab test of a ray against a box; t is the distance along the ray where it enters.</summary>
	static bool Hit(Ray ray, Bounds box, out float t)
	{
		float near = 0f, far = float.MaxValue;
		t = 0f;
		for (int i = 0; i < 3; i++)
		{
			float o = ray.origin[i], d = ray.direction[i], min = box.min[i], max = box.max[i];
			if (Mathf.Abs(d) < 1e-8f)
			{
				if (o < min || o > max) return false;
				continue;
			}
			float t1 = (min - o) / d, t2 = (max - o) / d;
			if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
			near = Mathf.Max(near, t1);
			far = Mathf.Min(far, t2);
			if (near > far) return false;
		}
		t = near;
		return true;
	}
}
