/*
 * Two serializable inspector records: a prefab placement with name, position, scale and parent,
 * and a map piece prefab.
 */
using UnityEngine;

[System.Serializable]
public struct PrefabSpawnerObject {
	public string name;
	public GameObject prefab;
	public Vector3 position;
	public Vector3 scale;
	public Transform parent;
}

[System.Serializable]
public struct MapPieceItem {
	public GameObject prefab;
	public string spriteNames; 	// using space. ex) zone1_piece_a zone1_piece_b zone1_piece_c
}
