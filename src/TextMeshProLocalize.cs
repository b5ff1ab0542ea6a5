/*
 * Declares a MonoBehaviour component whose Awake hook runs no code at all.
 */
using UnityEngine;
using TMPro;

public class TextMeshProLocalize : MonoBehaviour
{
	void Awake()
	{
	}
}
