/*
 * Spawns a building prop with a random quarter-turn yaw and grows it in with iTween while its
 * collider and gravity are off. oncompleteFunc turns them back on when the scale tween ends. A hit
 * from an object tagged "train" or "touchObj" starts a KILL_TIME countdown in Update. When it runs
 * out, the parent object is destroyed and MainController receives ObjectDead with this component.
 */
using UnityEngine;

public class Building : MonoBehaviour {
	public static float KILL_TIME = 5f;	// トレインが来てから何秒で倒れるか？
	private bool isAttack;
	private float kill_timer;
	private float scale;
	public int buildingType;

	// Use this for initialization
	void Start () {
		
		// Integer Random.Range excludes its max, so the result is 1 to 4 and the yaw is 90, 180,
		// 270 or 360 degrees.
		transform.eulerAngles = new Vector3(-90f,90f*Random.Range(1,5),0f);
		
		if(this.gameObject.name == "b1") scale = 2f;
		else if(this.gameObject.name == "b2") scale = 1.5f;
		else if(this.gameObject.name == "b3") scale = 1.7f;
		else scale = 1.2f;

		// "b4" carries a MeshCollider and the others a BoxCollider; oncompleteFunc re-enables by
		// the same name test, so both places must agree.
		if(this.gameObject.name == "b4"){
			this.gameObject.GetComponent<MeshCollider> ().enabled = false;
		}else{
			this.gameObject.GetComponent<BoxCollider> ().enabled = false;
		}
		this.gameObject.GetComponent<Rigidbody> ().useGravity = false;
		this.gameObject.transform.localScale = new Vector3(transform.localScale.x/1.2f,transform.localScale.y/1.2f,0f);
		iTween.ScaleTo(this.gameObject,iTween.Hash("x",scale, "y",scale ,"z",scale ,     "time",0.6f,"easetype","easeOutBack",
		                                            "oncomplete","oncompleteFunc","oncompletetarget",this.gameObject));
		iTween.RotateFrom(this.gameObject,iTween.Hash("y",360f,"time",0.4f));
		
	}
	
	void oncompleteFunc(){
		if(this.gameObject.name == "b4"){
			this.gameObject.GetComponent<MeshCollider> ().enabled = true;
		}else{
			this.gameObject.GetComponent<BoxCollider> ().enabled = true;
		}
		this.gameObject.GetComponent<Rigidbody> ().useGravity = true;
	}
	// Update is called once per frame
	void Update () {
		if (isAttack) {
			kill_timer-=Time.deltaTime;
			if(kill_timer <= 0){
				Destroy(this.transform.parent.gameObject);
				GameObject.Find("MainController").SendMessage("ObjectDead",this);
			}
		}
	}

	void OnCollisionEnter(Collision collision){
		if (collision.gameObject.CompareTag ("train") || collision.gameObject.CompareTag ("touchObj")) {
			MyDebug.Log ("OnCollisionEnter train");
			// A further hit restarts the countdown at the full KILL_TIME instead of shortening it.
			kill_timer = KILL_TIME;	
			isAttack = true;
		}
	}
}
