/*
 * Spins targetStar about z while any collider is inside this trigger. rotateStar also counts time
 * spent in the trigger and flips isYellow every 0.4 seconds. Entering resets that timer and sets
 * isYellow.
 */
using UnityEngine;

public class LoadingHitArea : MonoBehaviour {
	public GameObject targetStar;
	private float speed = 800;
	private float stayTimer;
	private bool isYellow;
	
	// Use this for initialization
	void Start () {
		targetStar.GetComponent<UISprite>().color = Color.yellow;
	}
	
	// Update is called once per frame
	void Update () {
		
	}
	
	void OnTriggerEnter(Collider other){ 
		rotateStar();
		stayTimer = 0f;
		isYellow = true;
	}
	void OnTriggerStay(Collider other){ 
		rotateStar();
	}
	void OnTriggerExit(Collider other){ 
	}

	public void rotateStar() {
		// At speed 800 degrees per second and 60 fps, each call turns the star about 13.3 degrees.
		targetStar.transform.eulerAngles += new Vector3(0f,0f,speed*Time.deltaTime);
		stayTimer += Time.deltaTime;
		// A flip happens on the first frame past 0.4 s, and the timer then restarts from zero.
		if (stayTimer > 0.4f) {
			stayTimer = 0;
			isYellow = !isYellow;
		}
	}
}
