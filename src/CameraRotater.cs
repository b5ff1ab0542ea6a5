/*
 * Rotates the camera about the origin from (0, 0, -10) by -ratioX times maxAngleX degrees, keeping
 * its distance and pointing it at the origin.
 */
using UnityEngine;

public class CameraRotater : MonoBehaviour
{
	public float maxAngleX = 25f;
    public float maxAngleY = 20f;
    
    // default camera position
	private Vector3 camWorldPosition = new Vector3(0f, 0f, -10f);

    public void Rotate(float ratioX)
    {
		float angleX = -ratioX * maxAngleX;
		transform.position = Vector3.RotateTowards(camWorldPosition, new Vector3(1f, 0f, 0f), Mathf.Deg2Rad * angleX, 0f);
        transform.LookAt(Vector3.zero);
	}
}
