/*
 * Destroys its own object once the attached particle system's duration has elapsed, timed from
 * Start.
 */
using UnityEngine;

public class ToonWater : MonoBehaviour {
	private float effectTime;
	
	// Use this for initialization
	void Start () {
		effectTime = this.gameObject.GetComponent<ParticleSystem>().duration;
		Invoke("effectRemove",effectTime);
	}
	
	void effectRemove(){
		Destroy(this.gameObject);
	}
}
