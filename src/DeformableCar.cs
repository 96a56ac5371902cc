/*
 * Records the mesh vertices at Start so that ReformMesh can restore that original shape later.
 */
using UnityEngine;

public class DeformableCar : MonoBehaviour {

	private Vector3[] originalVertices;

	void Start(){
		originalVertices = GetComponent<MeshFilter>().mesh.vertices;
	}

	public void ReformMesh(){
		GetComponent<MeshFilter>().mesh.vertices = originalVertices;
	}
}
