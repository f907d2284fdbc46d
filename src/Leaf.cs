/*
 * Spawns a leaf-burst particle effect at this object's position and rotation whenever a collider
 * tagged "train" enters its trigger.
 */
using UnityEngine;

public class Leaf : MonoBehaviour {

	void OnTriggerEnter(Collider other) {
		if (other.transform.gameObject.CompareTag ("train")) {
			Instantiate(Resources.Load("FX/3D Leaves Explosion 01 PS"), transform.position, transform.rotation);
		}
		
	}

}
