/*
 * Grows a tree from zero scale with an elastic iTween, with the child "tree" collider and gravity
 * off until the tween completes. It also spawns a leaf burst 6 units above itself, which
 * effectRemove destroys after the particle duration. A hit from "train" or "touchObj" starts a
 * KILL_TIME countdown, after which this object is destroyed and MainController receives
 * ObjectDead.
 */
using UnityEngine;

public class Tree : MonoBehaviour {
	public static float KILL_TIME = 5f;	// トレインが来てから何秒で倒れるか？
	private bool isAttack;
	private float kill_timer;
	private float scale;
	private GameObject effect;
	private Transform child;
	public int treeType;

	// Use this for initialization
	void Start () {
		child = this.transform.FindChild("tree");
		child.GetComponent<BoxCollider> ().enabled = false;
		this.gameObject.GetComponent<Rigidbody> ().useGravity = false;
		this.gameObject.transform.localScale = new Vector3(0f,0f,0f);
		iTween.ScaleTo(this.gameObject,iTween.Hash("x",1f, "y",1f ,"z",1f ,     "time",0.6f,"easetype","easeOutElastic",
		                                            "oncomplete","oncompleteFunc","oncompletetarget",this.gameObject));
		// 葉っぱエフェクト
		effect = Instantiate(Resources.Load("FX/3D Leaves Explosion 01 PS"), transform.position, transform.rotation) as GameObject;
		// The effect is instantiated without a parent, so its localPosition is its world position,
		// 6 units above the tree.
		effect.transform.localPosition = new Vector3(this.transform.position.x,this.transform.position.y+6f,this.transform.position.z);
		float seconds = effect.GetComponent<ParticleSystem>().duration;
		Invoke("effectRemove",seconds);
	}
	
	void oncompleteFunc(){
		child.GetComponent<BoxCollider> ().enabled = true;
		this.gameObject.GetComponent<Rigidbody> ().useGravity = true;
	}

	void effectRemove(){
		Destroy(effect);
	}

	// Update is called once per frame
	void Update () {
		if (isAttack) {
			kill_timer-=Time.deltaTime;
			if(kill_timer <= 0){
				// This destroys the tree's own object, whereas Building destroys its parent.
				Destroy(this.gameObject);
				GameObject.Find("MainController").SendMessage("ObjectDead",this);
			}
		}
	}
	
	void OnCollisionEnter(Collision collision){
		if (collision.gameObject.CompareTag ("train") || collision.gameObject.CompareTag ("touchObj")) {
			MyDebug.Log ("OnCollisionEnter train");
			// A further hit restarts the countdown at the full KILL_TIME.
			kill_timer = KILL_TIME;	
			isAttack = true;
		}
	}
}
