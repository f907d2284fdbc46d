/*
 * Grows a puddle to r times unit scale. While a train stays in its trigger, it spawns a splash on
 * roughly one physics step in three, counting waterNum down. Once waterNum drops below zero,
 * splashing stops and the puddle shrinks. oncompleteFunc then notifies MainController and destroys
 * the parent object.
 */
using UnityEngine;

public class Water : MonoBehaviour {
	private float scale;
	private GameObject effect;
	private bool waterFlag = true;
	/// <summary>
	/// Because the check below runs before each decrement, the puddle gives 101 splashes, from 100
	/// down to -1, before it starts shrinking.
	/// </summary>
	private int waterNum = 100;
	public float r = 4f;

	// Use this for initialization
	void Start () {
		this.gameObject.transform.localScale = new Vector3(0f,0f,0f);
		iTween.ScaleTo(this.gameObject,iTween.Hash("x",1f * r, "y",1f * r ,"z",1f * r ,     "time",0.6f,"easetype","easeInOutQuad"));
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	void OnTriggerStay(Collider other) {
		if (waterNum < 0) {
			waterFlag = false;
			// 水溜め小さくなって消える
			iTween.ScaleTo(this.gameObject,iTween.Hash("x",0f, "y",0f ,"z",0f ,     "time",0.6f,"easetype","easeInQuad",
			                                            "oncomplete","oncompleteFunc","oncompletetarget",this.gameObject));
		}

		// Integer Random.Range(0,3) yields 0, 1 or 2, so each trigger-stay step has a one-in-three
		// chance to splash.
		if (other.transform.gameObject.CompareTag ("train") && waterFlag && Random.Range(0,3) == 1) {
			effect = Instantiate(Resources.Load("FX/ToonWater - PS - Splash"), transform.position, transform.rotation) as GameObject;
			effect.transform.eulerAngles = new Vector3(270f,0f,0f);
			float seconds = effect.GetComponent<ParticleSystem>().duration;
			Invoke("effectRemove",seconds);
			waterNum--;
		}
		
	}
	
	void effectRemove(){
		Destroy(effect);
	}

	void oncompleteFunc(){
		// MainController is notified before the parent is destroyed, and the component reference
		// passed is still valid until the end of the frame.
		GameObject.Find("MainController").SendMessage("ObjectDead",this);
		Destroy(this.transform.parent.gameObject);
	}
	
}
