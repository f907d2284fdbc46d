/*
 * Shows the sprite "TR" plus a two-digit trainTypeId (3 gives "TR03") and passes clicks with that
 * id to UIScript on MyUI.
 */
using UnityEngine;

public class TrainSelecter : MonoBehaviour {

	public int trainTypeId;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	public void reflesh(){
		
		UISprite TrainImageSprite = this.transform.Find("TrainImage").GetComponent<UISprite>();
		TrainImageSprite.spriteName = string.Format("TR{0:D2}", trainTypeId);


	}
	
	public void actionClick() {

		MyDebug.Log("actionClick, type=" + trainTypeId);
		GameObject.Find("MyUI").GetComponent<UIScript>().actionSelectTrain(trainTypeId);
	}
}
