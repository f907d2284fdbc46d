/*
 * Turns touch input into either a drawn railway track or a joystick-style drive value, runs every
 * train each frame, and saves or reloads the scene. When cameraTarget is -1, a drag is sampled on
 * the ground into myTouchList at one-unit spacing and shown by a LineRenderer; on release a short
 * stroke is dropped, a tap places a tree, building or water, and a longer stroke becomes a Train,
 * either at once or after the selection panel. When cameraTarget indexes a train, the same presses
 * instead set movePosition. trainsAndObjects keeps every placed item in creation order, which
 * trash uses to undo the newest group and saveData writes out; loadData2 replays such a file
 * through makeTrain and makeObject.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MainController : MonoBehaviour {

	private MySound mySound;
	private UIScript uiScript;

	/// <summary>
	/// Holds the LineRenderer that previews the stroke being drawn.
	/// </summary>
	GameObject touchLineGO;
	/// <summary>
	/// Stroke points in world space with y = 0, one unit apart; null whenever no stroke is pending.
	/// </summary>
	private List<Vector3> myTouchList;
	/// <summary>
	/// Shared by both press modes; true only while a press that started a drag or stroke is held.
	/// </summary>
	private bool isDrag = false;
	MousePositionSmoother smoother;

	/// <summary>
	/// Newest train sits at index 0, because each one is inserted at the front.
	/// </summary>
	public List<Train> trains;
	/// <summary>
	/// Mixed Train, Tree, Building and Water entries in creation order, newest last.
	/// </summary>
	public ArrayList trainsAndObjects;
	public int cameraTarget;

	private bool isLoop = false;

	/// <summary>
	/// Each axis stays within -1..1 while dragging and returns to zero on press and release.
	/// </summary>
	public Vector2 movePosition = Vector2.zero;

	/// <summary>
	/// While positive, Update still moves the trains but skips all drag handling.
	/// </summary>
	public float touchWaitTime;

	private bool showHelpFirstPlay = false;
	private float showHelpDeltaTime = 0;

	private int trainIndex;

	void OnEnable(){
		// With NGUI, presses that no widget handles fall through to this object, which is how
		// OnPress gets called.
		UICamera.fallThrough = gameObject;
	}
	void OnDisable(){
		UICamera.fallThrough = null;
	}
	void OnApplicationPause(bool pause) {
	}

	void Awake () {
		Application.targetFrameRate = 60;
		Input.multiTouchEnabled = false;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		// The default of 1 makes a fresh install count as a first play; the key is set to 0
		// straight after.
		if (PlayerPrefs.GetInt("prefKeyFirstPlay",1)>0){
			showHelpFirstPlay = true;
			showHelpDeltaTime = 0.5f;
			PlayerPrefs.SetInt("prefKeyFirstPlay",0);
			PlayerPrefs.Save();
		}
	}

	// Use this for initialization
	void Start () {
		mySound = GameObject.Find("mySound").GetComponent<MySound>();
		uiScript = GameObject.Find("MyUI").GetComponent<UIScript>();

		int howManyGames = PlayerPrefs.GetInt("prefKeyHowManyGames",0);
		howManyGames++;
		PlayerPrefs.SetInt("prefKeyHowManyGames",howManyGames);
		PlayerPrefs.Save();

		smoother = new MousePositionSmoother();
		smoother.create();

		touchLineGO = new GameObject("touchLine");
		LineRenderer lr = touchLineGO.AddComponent<LineRenderer>();
		lr.SetColors(Color.white, Color.white);
		lr.material = new Material(Shader.Find("Diffuse"));
		lr.material.color = Color.blue;
		// The list is still null here, so this only hides the empty line.
		updateTouchLine();

		trains = new List<Train>();
		trainsAndObjects = new ArrayList();

		// -1 means no train is followed, so presses draw track.
		cameraTarget = -1;

		initialTrain();
	}
	
	// Update is called once per frame
	void Update () {

		if (showHelpFirstPlay) {
			showHelpDeltaTime -= Time.deltaTime;
			if (showHelpDeltaTime < 0){
				showHelpFirstPlay = false;
				// The help menu opens half a second after a first play, and only when
				// MyUtility.isJP() is true.
				if(MyUtility.isJP()){
					GameObject.Find("MyUI").GetComponent<UIScript>().actionMenuHelp();
				}
			}
		}

		if (trains != null && trains.Count>0){
			for (trainIndex=0; trainIndex<trains.Count; trainIndex++){
				// Only the followed train in DRIVE mode uses moveTarget; the others use move.
				if (cameraTarget == trainIndex && uiScript.mode==UIScript.UI_MODE.DRIVE){
					trains[trainIndex].moveTarget();
				}else {
					trains[trainIndex].move();
				}
			}
		}

		if (autoCloseDeltaTime > 0){
			autoCloseDeltaTime -= Time.deltaTime;
		}

		if (touchWaitTime > 0){
			touchWaitTime -= Time.deltaTime;
			// Returning here means the wait blocks input but not train movement.
			return;
		}

		if (cameraTarget != -1){
			if (isDrag == true){
				MyDebug.Log(movePosition);
				// Pixel offset from the press point divided by 50 and clamped: a 25-pixel drag
				// right gives 0.5, 50 or more gives 1. The vertical axis is negated, so dragging
				// up gives a negative y.
				movePosition.x = Mathf.Clamp((Input.mousePosition.x -startPos.x)/50, -1, 1);
				movePosition.y = -Mathf.Clamp((Input.mousePosition.y-startPos.y)/50, -1, 1);
			}
		}else {

			if (isDrag) {
				if (myTouchList != null && myTouchList.Count>0){
					if (myTouchList.Count>2){
						mySound.playSERailWrite();
					}
					Vector3 vec = mousePositionToWorldPosition(Input.mousePosition);
					// (0,-1,0) marks a ray that missed the ground; a real hit always has y = 0, so
					// it cannot match.
					if (vec != new Vector3(0,-1,0)){
						vec = smoother.append(vec);
						// Fills the gap in one-unit steps toward the smoothed point: 3.4 units
						// away adds points at 1, 2 and 3 units and leaves 0.4 for later frames.
						// Each added point rearms the one-second auto-close timer.
						while((vec - myTouchList[myTouchList.Count-1]).sqrMagnitude >= 1.0f) {
							Vector3 newV = vec - myTouchList[myTouchList.Count-1];
							newV = newV.normalized * 1.0f;
							myTouchList.Add(myTouchList[myTouchList.Count-1] + newV);
							updateTouchLine();
							autoCloseDeltaTime = 1.0f;
						}
						// Red shows that releasing now would close a loop, using the same
						// 110-point and 5-unit test as touchLineEnd.
						if (myTouchList.Count > 110 && Vector3.Distance(myTouchList[myTouchList.Count-1],myTouchList[0])<5.0f){
							touchLineGO.GetComponent<LineRenderer>().material.color = Color.red;
						}else {
							touchLineGO.GetComponent<LineRenderer>().material.color = Color.blue;
						}
					}
				}
				// Ends the stroke even with the finger down once a full second passes without a
				// new point.
				if (autoCloseDeltaTime <= 0){
					touchLineEnd();
				}
			}
		}

		
	}
	void OnPress(bool isDown){

		if (cameraTarget != -1){
			acceptTouchMove(isDown);
		}else {
			acceptTouchLine(isDown);
		}
	}
	private float autoCloseDeltaTime = 0f;
	private Vector3 startPos;
	/// <summary>
	/// Records the press origin that Update measures drag offsets from.
	/// </summary>
	private void acceptTouchMove(bool isDown){
		if (isDown){
			isDrag = true;
			startPos = Input.mousePosition;
			movePosition = Vector2.zero;
		}else if (isDown == false && isDrag){
			movePosition = Vector2.zero;
			isDrag = false;
		}
	}
	private void acceptTouchLine(bool isDown){
		if (isDown){
			// Each stroke starts from a reset smoother and a fresh list, so the earlier stroke's
			// points are gone.
			smoother.reset();
			myTouchList = new List<Vector3>();

			Vector3 vec = mousePositionToWorldPosition(Input.mousePosition);
			// A press that misses the ground leaves isDrag false, so its release does nothing.
			if (vec != new Vector3(0,-1,0)){
				vec = smoother.append(vec);
				myTouchList.Add(vec);
				updateTouchLine();
				isDrag = true;
				autoCloseDeltaTime = 1.0f;
			}

		}else if (isDown == false && isDrag){
			touchLineEnd();
		}
	}
	void touchLineEnd(){
		// A single point means the finger never moved a whole unit, so it is treated as a tap that
		// places an object.
		if (myTouchList.Count == 1){
			pointTouch();
		}else{
			mySound.stopSE();
			// Strokes under 10 points are discarded with no train built.
			if (myTouchList.Count<10){
				isDrag = false;
				myTouchList = null;
				updateTouchLine();
				
				return;
			}
			// More than 110 points ending within 5 units of the start close into a loop by
			// repeating the first point; any other stroke is lengthened at both ends.
			if (myTouchList.Count>110 && Vector3.Distance(myTouchList[myTouchList.Count-1],myTouchList[0])<5.0f){
				myTouchList.Add(myTouchList[0]);
				isLoop = true;
			}else {
				isLoop = false;
				extendTouchList();
			}

			// The default of 1 opens the selection panel and keeps myTouchList pending; otherwise
			// a train is built straight away.
			if (PlayerPrefs.GetInt("prefKeySelectTrain",1)>0){
				GameObject.Find("MyUI").GetComponent<UIScript>().actionSelectPanelOpen();
			}else {
				makeTrain();
			}
		}
		isDrag = false;

	}

	public void makeTrain(int type){
		MyDebug.Log("makeTrain:"+type);

		// The type is handed over through Define.nextTrainType before building.
		Define.nextTrainType = type;

		makeTrain();
	}

	public void makeTrain(){

		Train t =  new Train();
		t.isLoop = isLoop;
		// When make fails, nothing is added, but the stroke is still cleared and the sound still
		// played.
		if(t.make(myTouchList)){
			trains.Insert(0,t);
			trainsAndObjects.Add(t);
			
			// Trains over the cap drop the oldest, which sits last in trains: with a cap of 3,
			// adding a fourth destroys the one at index 3 and removes it from both lists.
			if (trains.Count>Define.howManyTrains){
				trainsAndObjects.RemoveAt(trainsAndObjects.IndexOf(trains[trains.Count-1]));
				trains[trains.Count-1].destory();
				trains.RemoveAt(trains.Count-1);
			}
		}

		myTouchList = null;
		updateTouchLine();
		mySound.playSERailAdd();
	}

	/// <summary>
	/// Throws away the pending stroke and hides its preview.
	/// </summary>
	public void cancelTrain(){
		myTouchList = null;
		updateTouchLine();
	}

	void pointTouch(){
		MyDebug.Log("touch!");

		ray = Camera.main.ScreenPointToRay(Input.mousePosition); 
		// This ray uses no layer mask, so any collider gives the placement point.
		if(!Physics.Raycast(ray.origin, ray.direction,out hit))
			return;
		
		Vector3 worldPos = ray.GetPoint(hit.distance);
		int type = PlayerPrefs.GetInt("prefKeyObjectType",1);

		int num = 0;
		float r = 0;
		// Random.Range on ints excludes its top value: trees get variant 1–3, buildings 1–5. Any
		// other type places water with r from 2 to 6.
		switch (type){
		case 1:
			num = UnityEngine.Random.Range(1,4);
			break;
		case 2:
			num = UnityEngine.Random.Range(1,6);
			break;
		default:
			r = Random.Range(1.0f, 3.0f) * 2.0f;
			break;
		}
		makeObject(worldPos,type,num,r);
	}

	/// <summary>
	/// Shared scratch values for pointTouch and mousePositionToWorldPosition.
	/// </summary>
	Ray ray;
	RaycastHit hit;

	void makeObject(Vector3 pos, int objType, int type, float r){
		
		GameObject o;
		// objType chooses the prefab and type its numbered variant; the component for buildings
		// and water sits on a named child. Every item is appended to trainsAndObjects and its root
		// tagged touchObj.
		switch (objType){
		case 1:
			o = Instantiate(Resources.Load("Prefabs/tree"+type), pos, Quaternion.identity) as GameObject;
			Tree to = o.GetComponent<Tree>();
			to.treeType = type;
			trainsAndObjects.Add(to);
			mySound.playSEObjectTreeAdd();
			break;
		case 2:
			o = Instantiate(Resources.Load("Prefabs/building" + type), pos, Quaternion.identity) as GameObject;
			Building bo = o.transform.FindChild("b"+type).GetComponent<Building>();
			bo.buildingType = type;
			trainsAndObjects.Add(bo);
			mySound.playSEObjectBuildingAdd();
			break;
		default:
			o = Instantiate(Resources.Load("Prefabs/water"), pos, Quaternion.identity) as GameObject;
			Water wo = o.transform.FindChild("water").GetComponent<Water>();
			wo.r = r;
			trainsAndObjects.Add(wo);
			mySound.playSEObjectWater();
			break;
		}
		o.tag = "touchObj";
	}

	void updateTouchLine(){
		// Null or empty hides the line rather than leaving old vertices.
		if (myTouchList == null || myTouchList.Count==0){
			touchLineGO.GetComponent<LineRenderer>().SetVertexCount(0);
			touchLineGO.GetComponent<LineRenderer>().enabled = false;
			return;
		}
		touchLineGO.GetComponent<LineRenderer>().enabled = true;
		touchLineGO.GetComponent<LineRenderer>().SetVertexCount(myTouchList.Count);
		for(int i = 0; i < myTouchList.Count; i++) {
			// Every vertex is rebuilt each call and lifted to y = 1.5 so the line draws above the
			// ground at y = 0.
			touchLineGO.GetComponent<LineRenderer>().SetPosition(i, new Vector3(myTouchList[i].x,1.5f,myTouchList[i].z));
		}

	}

	Vector3 mousePositionToWorldPosition(Vector3 mouseposition){
		Vector3 returnV = new Vector3(0,-1,0);
		
		ray = Camera.main.ScreenPointToRay(mouseposition);
		// Only colliders on layer 8 count as ground for drawing.
		int mask = (1 << 8);
		if (Physics.Raycast(ray.origin, ray.direction,out hit,Mathf.Infinity,mask)) {
			returnV = ray.GetPoint(hit.distance);
			// Flattened to y = 0 so all stroke points lie on one plane.
			returnV.y = 0;
		}
		
		return returnV;
	}

	//--------------------------------
	//	カメラ対象関連
	//--------------------------------

	public bool isCameraTargetEnabled(){
		if (trains == null || trains.Count == 0){
			return false;
		}else {
			return true;
		}
	}

	public void CameraTargetNext(){
		if (trains == null || trains.Count == 0){
			return;
		}

		cameraTarget++;
		// Wraps past the last train: with 3 trains, target 2 goes to 0, and -1 goes to 0.
		if (cameraTarget>(trains.Count-1)){
			cameraTarget = 0;
		}
	}

	public void CameraTargetPrev(){
		if (trains == null || trains.Count == 0){
			return;
		}

		cameraTarget--;
		// From 0 or -1 this wraps to the last index.
		if (cameraTarget<0){
			cameraTarget = trains.Count-1;
		}

	}
	public void CameraTargetStart(){
		if (trains == null || trains.Count == 0){
			return;
		}

		// Starts following the newest train.
		cameraTarget = 0;
	}
	public void CameraTargetStop(){
		cameraTarget = -1;
	}



	//--------------------------------
	//	ゴミ箱処理
	//--------------------------------

	public void trash(){
		// Removes the newest run of one kind, walking back from the end: [Train, Tree, Water,
		// Water] loses both Water entries, [Train, Tree] loses the Tree, and a newest Train is
		// removed on its own.
		if (trainsAndObjects.Count == 0) return;
		mySound.playSEBtnTrash();

		System.Type t = null;
		for(int i=trainsAndObjects.Count-1; i>=0; i--){
			if (trainsAndObjects[i] is Train){
				if (t == null){
					// The last Train in trainsAndObjects is also trains[0], since both lists gain
					// each train in step.
					trains[0].destory();
					trains.RemoveAt(0);
					trainsAndObjects.RemoveAt(i);
				}
				// Reaching a train after objects were removed stops the walk and keeps the train.
				break;
			}else if (trainsAndObjects[i] is Tree){
				if (t == null || t == typeof(Tree)){
					UnityEngine.Object.Destroy(((Tree)trainsAndObjects[i]).gameObject);
					trainsAndObjects.RemoveAt(i);
					t = typeof(Tree);
				}else {
					break;
				}
			}else if (trainsAndObjects[i] is Building){
				if (t == null || t == typeof(Building)){
					UnityEngine.Object.Destroy(((Building)trainsAndObjects[i]).gameObject);
					trainsAndObjects.RemoveAt(i);
					t = typeof(Building);
				}else {
					break;
				}
			}else if (trainsAndObjects[i] is Water){
				if (t == null || t == typeof(Water)){
					UnityEngine.Object.Destroy(((Water)trainsAndObjects[i]).gameObject);
					trainsAndObjects.RemoveAt(i);
					t = typeof(Water);
				}else {
					break;
				}
			}
		} 

		// The environment sound stops once no trains remain.
		if (!isCameraTargetEnabled()){
			mySound.stopSEEnv();
		}
	}

	//--------------------------------
	//	通常関数
	//--------------------------------
	public void deleteAll(){
		if (trainsAndObjects.Count == 0) return;

		for (int i=0; i< trainsAndObjects.Count; i++){
			if (trainsAndObjects[i] is Train){
				((Train)trainsAndObjects[i]).destory();
			}else if (trainsAndObjects[i] is Tree){
				UnityEngine.Object.Destroy(((Tree)trainsAndObjects[i]).gameObject);
			}else if (trainsAndObjects[i] is Building){
				UnityEngine.Object.Destroy(((Building)trainsAndObjects[i]).gameObject);
			}else if (trainsAndObjects[i] is Water){
				UnityEngine.Object.Destroy(((Water)trainsAndObjects[i]).gameObject);
			}
		}

		// The lists are replaced rather than cleared after every item has been destroyed.
		trains = new List<Train>();
		trainsAndObjects = new ArrayList();
	}
	

	
	public void initialTrain(){

		myTouchList = new List<Vector3>();

		float r = 25;
		float r2 = 2f; 

		// a is the distance from the centre to a 2-unit chord, so b is half that chord's central
		// angle, about 0.04 rad; consecutive points are then about one unit apart, like drawn
		// strokes.
		float a = Mathf.Sqrt(r*r - (r2*r2)/4);

		float b = Mathf.PI/2 - Mathf.Atan((2 * a) / (r2));

		float cb =  b * (180f/Mathf.PI);
		MyDebug.Log(cb);
		float th = 0;
		float i = 0;
		while(true){
			i++;

			// Circle of radius 25 around (2, -36), giving about 158 points before th reaches 2π.
			float x = 2 + (r * Mathf.Cos(th));
			float z = -36 + (r * Mathf.Sin(th));
			myTouchList.Add(new Vector3(x,0,z));
			th = th + b;
			if (th>= 2*Mathf.PI) break;
		}

		MyDebug.Log(i);

		Train t =  new Train();
		// The startup train is a loop and is not checked against the train cap.
		t.isLoop = true;
		if(t.make(myTouchList)){
			trains.Insert(0,t);
			trainsAndObjects.Add(t);
		}
		myTouchList = null;
	}

	private void extendTouchList(){
		
		// Strokes under 10 or over 300 points are left as they are.
		if (myTouchList.Count<10) return;
		if (myTouchList.Count>300) return;
		List<Vector3> frontList = new List<Vector3>();
		// frontV is the average outward step over the first four steps; 150 such steps are
		// prepended, farthest first, so the order runs straight into the stroke.
		Vector3 frontV = (myTouchList[0] - myTouchList[4])/4;
		for (int i=0; i<150; i++){
			frontList.Insert(0,myTouchList[0]+(frontV*(i+1)));
		}
		
		List<Vector3> endList = new List<Vector3>();
		// The end is extended the same way, so a 50-point stroke becomes 350 points.
		Vector3 backV = (myTouchList[myTouchList.Count-1] - myTouchList[myTouchList.Count-5])/4;
		for (int i=0; i<150; i++){
			endList.Add(myTouchList[myTouchList.Count-1]+(backV*(i+1)));
		}
		List<Vector3> newTouchList = new List<Vector3>();
		foreach(Vector3 v in frontList){
			newTouchList.Add(v);
		}
		foreach(Vector3 v in myTouchList){
			newTouchList.Add(v);
		}
		foreach(Vector3 v in endList){
			newTouchList.Add(v);
		}
		
		myTouchList = newTouchList;
		
	}

	public void ObjectDead(object o){
		MyDebug.Log("ObjectDead");
		// o must be in the list, because RemoveAt throws for the -1 that IndexOf returns when it
		// is missing.
		trainsAndObjects.RemoveAt(trainsAndObjects.IndexOf(o));
	}

	// DATA SAVE LOAD
	public void saveData(string title, string utcDateTimeStr){

		List<object> trainObjList = new List<object>();
		int totalTrackLength = 0;
		int objectNumber = 0;
		for (int i=0; i<trainsAndObjects.Count; i++){

			Dictionary<string,object> trainObjDic = new Dictionary<string,object>();
			// loadData2 matches this kind string against typeof(X).Name.
			trainObjDic["kind"] = trainsAndObjects[i].GetType().ToString();
			if (trainsAndObjects[i] is Train){
				List<object> trainTouchList = new List<object>();

				// A train is saved as its section centres; totalTrackLength counts sections over
				// all trains, and objectNumber counts every non-train item.
				for(int j = 0; j < ((Train)trainsAndObjects[i]).sections.Length; j++) {

					Dictionary<string,object> trainPos = new Dictionary<string,object>();
					trainPos["x"] = ((Train)trainsAndObjects[i]).sections[j].center.x;
					trainPos["z"] = ((Train)trainsAndObjects[i]).sections[j].center.z;
					trainTouchList.Add(trainPos);
					totalTrackLength++;
				}

				trainObjDic["pos"] = trainTouchList;
				trainObjDic["type"] = ((Train)trainsAndObjects[i]).type;
				trainObjDic["loop"] = ((Train)trainsAndObjects[i]).isLoop ? 1 : 0; 
			}else if (trainsAndObjects[i] is Tree){
				Dictionary<string,object> trainPos = new Dictionary<string,object>();
				trainPos["x"] = ((Tree)trainsAndObjects[i]).transform.position.x;
				trainPos["z"] = ((Tree)trainsAndObjects[i]).transform.position.z;
				trainObjDic["pos"] = trainPos;
				trainObjDic["type"] = ((Tree)trainsAndObjects[i]).treeType;

				objectNumber++;
			}else if (trainsAndObjects[i] is Building){
				Dictionary<string,object> trainPos = new Dictionary<string,object>();
				trainPos["x"] = ((Building)trainsAndObjects[i]).transform.position.x;
				trainPos["z"] = ((Building)trainsAndObjects[i]).transform.position.z;
				trainObjDic["pos"] = trainPos;
				trainObjDic["type"] = ((Building)trainsAndObjects[i]).buildingType;

				objectNumber++;
			}else if (trainsAndObjects[i] is Water){
				Dictionary<string,object> trainPos = new Dictionary<string,object>();
				trainPos["x"] = ((Water)trainsAndObjects[i]).transform.position.x;
				trainPos["z"] = ((Water)trainsAndObjects[i]).transform.position.z;
				trainObjDic["pos"] = trainPos;
				trainObjDic["r"] = ((Water)trainsAndObjects[i]).r;

				objectNumber++;
			}

			trainObjList.Add(trainObjDic);
		}


		string str = MiniJSON.Json.Serialize(trainObjList);
		MyDebug.Log(str);

		string doc = Application.persistentDataPath;
		// Both files share the utcDateTimeStr name in persistentDataPath: .data holds the items,
		// .meta the summary.
		string savePath = doc + "/" + utcDateTimeStr + ".data";

		MyDebug.Log("saveDataPath : " + savePath);

		System.IO.File.WriteAllText(savePath, str, System.Text.Encoding.UTF8);

		Dictionary<string,object> metaDic = new Dictionary<string,object>();
		string tStr = "___";
		// The title is stored with the fixed tStr prefix.
		metaDic["title"] = tStr + title;
		metaDic["utcDateTimeStr"] = utcDateTimeStr;
		metaDic["trackLength"] = totalTrackLength;
		metaDic["objectNumber"] = objectNumber;
		metaDic["cameraSize"] = uiScript.moveCamera.mainCamera.orthographicSize;
		metaDic["cameraTarget"] = cameraTarget;
		metaDic["mode"] = uiScript.mode;

		savePath = doc + "/" + utcDateTimeStr + ".meta";
		str = MiniJSON.Json.Serialize(metaDic);
		MyDebug.Log(str);
		
		MyDebug.Log("saveMetaPath : " + savePath);
		
		System.IO.File.WriteAllText(savePath, str, System.Text.Encoding.UTF8);

	}
	
	public void loadData(string utcDateTimeStr, float orthographicSize, bool isServerData){

		// The camera size is set before any data loads.
		uiScript.moveCamera.mainCamera.orthographicSize = orthographicSize;

		if (isServerData){
			StartCoroutine("loadServerData",utcDateTimeStr);
		}else {
			loadLocalData(utcDateTimeStr);
		}
	}

	void loadLocalData(string utcDateTimeStr){
		string doc = Application.persistentDataPath;
		string savePath = doc + "/" + utcDateTimeStr + ".data";

		string str = System.IO.File.ReadAllText(savePath, System.Text.Encoding.UTF8);
		// The coroutine is started by name with the file text as its argument.
		StartCoroutine("loadData2",str);
	}


	IEnumerator loadServerData(string utcDateTimeStr){
		string url = "http://trainapp.example/get.php?utcDateTimeStr=" + utcDateTimeStr;
		MyDebug.Log("url:" + url);

		WWW www = new WWW(url);

		yield return www;

		// A failed request is only logged and the scene is left unchanged.
		if (www.error != null) {
			MyDebug.Log("WWW Error: " + www.error);
		} else {

			string doc = Application.temporaryCachePath;
			string dataFilePath = doc + "/loadserver.data";
			// The bytes are written to a temp file and read back as UTF-8 text.
			System.IO.File.WriteAllBytes(dataFilePath,www.bytes);
			string dataStr = System.IO.File.ReadAllText(dataFilePath, System.Text.Encoding.UTF8);
			yield return StartCoroutine("loadData2",dataStr);
		} 
	}

	public IEnumerator loadData2(string dataStr){
		// Existing items are cleared first, so the file fully replaces the scene.
		deleteAll();

		
		
		List<object> list = MiniJSON.Json.Deserialize(dataStr) as List<object>;
		MyDebug.Log(list);

		for (var i = 0; i < list.Count; i++) {

			Dictionary<string, object> dic = list[i] as Dictionary<string, object>;

			// Entries with an unknown kind are skipped, but still wait out the delay.
			if ((string)dic["kind"] == typeof(Train).Name){

				int type = (int)((long)dic["type"]);
				int loop = (int)((long)dic["loop"]);

				List<Vector3> vecList = new List<Vector3>();
				List<object> posList = (List<object>)dic["pos"];
				for (var j = 0; j < posList.Count; j++){
					object xObj = (posList[j] as Dictionary<string, object>)["x"];
					object zObj = (posList[j] as Dictionary<string, object>)["z"];
					// MiniJSON gives whole numbers as long and others as double, so both are
					// accepted: a saved 3 arrives as long, 3.5 as double.
					Vector3 pos = new Vector3((float)(xObj is double ? (double)xObj : (long)xObj),0,
					                          (float)(zObj is double ? (double)zObj : (long)zObj));
					vecList.Add(pos);
				}

				// Loaded points are used as they stand, not lengthened again, and makeTrain still
				// applies the train cap.
				myTouchList = vecList;
				isLoop = loop==1?true:false;
				makeTrain(type);
				
			}else if ((string)dic["kind"] == typeof(Tree).Name){
				
				int type = (int)((long)dic["type"]);
				object xObj = (dic["pos"] as Dictionary<string, object>)["x"];
				object zObj = (dic["pos"] as Dictionary<string, object>)["z"];
				Vector3 pos = new Vector3((float)(xObj is double ? (double)xObj : (long)xObj),0,
				                          (float)(zObj is double ? (double)zObj : (long)zObj));
				
				makeObject(pos,1,type,0);

			}else if ((string)dic["kind"] == typeof(Building).Name){
				
				int type = (int)((long)dic["type"]);
				object xObj = (dic["pos"] as Dictionary<string, object>)["x"];
				object zObj = (dic["pos"] as Dictionary<string, object>)["z"];
				Vector3 pos = new Vector3((float)(xObj is double ? (double)xObj : (long)xObj),0,
				                          (float)(zObj is double ? (double)zObj : (long)zObj));
				
				makeObject(pos,2,type,0);

			}else if ((string)dic["kind"] == typeof(Water).Name){
				float r = (float)((double)dic["r"]);
				object xObj = (dic["pos"] as Dictionary<string, object>)["x"];
				object zObj = (dic["pos"] as Dictionary<string, object>)["z"];
				Vector3 pos = new Vector3((float)(xObj is double ? (double)xObj : (long)xObj),0,
				                          (float)(zObj is double ? (double)zObj : (long)zObj));
				
				// 3 falls to makeObject's default branch, which places water.
				makeObject(pos,3,0,r);
			}
			// The pause after each entry makes the scene rebuild one item at a time.
			yield return new WaitForSeconds(0.08f);
			
		}
		
		
	}
}
