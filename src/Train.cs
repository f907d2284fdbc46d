/*
 * Builds a train on a polyline and moves it along that line. make picks a car type and car count,
 * creates the cars under one root object, and turns the points into sections and a rail mesh. Car
 * positions are fractional section indices, and speed is in sections per second. Each frame the
 * caller uses either move, which runs its own speed cycle, or moveTarget, which eases speed toward
 * level times speedMax; level is stepped by moveTargetAccel and moveTargetDecel. Both paths end in
 * setTrainPos, which wraps the cars on a loop or reverses them at the ends of an open line.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Train {
	
	public GameObject myGameObject;
	
	/// <summary>
	/// center is the input point, direction is its unit heading on the XZ plane, positions are the
	/// rail edges 1 unit to each side, and touchPositions lie 4 units to each side.
	/// </summary>
	public struct Section {
		public Vector3 center;
		public Vector3 direction;		
		public Vector3[] positions;
		public Vector3[] touchPositions;
	}
	public Section[] sections;
	
	public float speed;
	public float speedMax;
	
	public float level;

	public bool isLoop;

	public bool direction;

	private bool accelOrDecel = true;
	
	
	public int type;

	private float trainHeight = 1f;
	public GameObject[] trainBoxes;
	private int trainCount;
	private int[] trainsPosIdx;
	/// <summary>
	/// These are the fractional section indices of the cars, with car 0 in front; trainsPosIdx
	/// holds their truncated values.
	/// </summary>
	private float[] trainsPosIdxFloat;
	
	/// <summary>
	/// This is the time left before move changes speed again, covering both cruising and standing
	/// still.
	/// </summary>
	private float uniformMotionTime;
	
	private GameObject railLineGO2;


	public List<GameObject> tunnels;
	
	
	public bool make(List<Vector3> positions){
		
		MyDebug.Log( "train.make:" + positions  + ", count:" + positions.Count);

		int tryCount = 0;
		while(true){

			tryCount++;
			if(tryCount > 300){
				return false;
			}

			if(Define.nextTrainType != -1){
				type = Define.nextTrainType;
				Define.nextTrainType = -1;
			}else{
				type = UnityEngine.Random.Range(0, Define.trainTypeMax);
			}
			
			// Because trains_width is an int, positions.Count / trains_width is integer division.
			// For example, 100 points with width 10 give 10, and 10 * 0.75 = 7.5 gives 7 cars. A
			// type that yields fewer than its minimum count is rejected, and another random type
			// is tried, up to 300 tries.
			trainCount = (int)(positions.Count / Define.trains_width[type] * 0.75);
			if(trainCount < Define.minTrainCount[type]){
				continue;
			}
			if(Define.maxTrainCount[type] < trainCount){
				trainCount = Define.maxTrainCount[type];
			}
			if(trainCount == 0){
				return false;
			}
			
			break;

		}

		speedMax = Define.trains_speed_max[type];

		myGameObject = new GameObject();
		myGameObject.name = "TR";
		
		trainsPosIdx = new int[trainCount];
		trainsPosIdxFloat = new float[trainCount];
		
		direction = true;

		string resourceName = string.Format("{0:D2}", type);
		MyDebug.Log(resourceName);

		trainBoxes = new GameObject[trainCount];
		// Car 0 uses prefab suffix 01, the last car 03, and the rest 02. A one-car train gets only
		// the 01 prefab.
		for(int i=0; i<trainCount; i++){
			GameObject TR;
			if(i == 0){
				TR = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/TR"+resourceName+"01"), new Vector3(10f, 0f, 0f), Quaternion.identity);
				TR.tag = "train";
				addPhysics(TR);
			}else if(i == trainCount-1){
				TR = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/TR"+resourceName+"03"), new Vector3(15f, 0f, 0f), Quaternion.identity);
				TR.tag = "train";
				addPhysics(TR);
			}else{
				TR = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/TR"+resourceName+"02"), new Vector3(20f, 0f, 0f), Quaternion.identity);
				TR.tag = "train";
				addPhysics(TR);
			}
			TR.transform.parent = myGameObject.transform;
			
			trainBoxes[i] = TR;
			trainsPosIdx[i]   = 0;
		}

		tunnels = new List<GameObject> ();
		createSections(positions);
		createMesh();
		
		for(int i=0; i<trainCount; i++){
			// Cars are spaced one width apart, counting back from car 0. For example, 3 cars of
			// width 10 start at indices 20, 10 and 0.
			trainsPosIdx[i] = Define.trains_width[type] * (trainCount-1 - i);
			trainsPosIdxFloat[i] = trainsPosIdx[i];
			setPositionAndRotation(trainsPosIdx[i], trainBoxes[i]);
		}
		
		return true;
	}
	
	/// <summary>
	/// The body is kinematic and has no gravity, so physics never moves it; its transform is set
	/// directly each frame.
	/// </summary>
	private void addPhysics(GameObject go){
		BoxCollider bc = go.AddComponent<BoxCollider>();
		bc.center = new Vector3(0f, 2f, 0f);
		bc.size = new Vector3(10f, 4f, 4f);
		
		Rigidbody rb = go.AddComponent<Rigidbody>();
		rb.mass = 100f;
		rb.drag = 0f;
		rb.angularDrag = 0.05f;
		rb.useGravity = false;
		rb.isKinematic = true;
	}

	/// <summary>
	/// The cars, rail and tunnels are all parented to myGameObject, so destroying it removes them
	/// all.
	/// </summary>
	public void destory(){
		GameObject.Destroy(myGameObject);
	}

	
	public void move(){
		
		// uniformMotionTime starts at 0, so the train first speeds up. When it reaches
		// trains_speed it holds that speed for trains_uniformMoveTime, then slows to 0, stays
		// stopped for trains_uniformStopTime, and the cycle repeats. level is updated so that
		// moveTarget can continue from the current speed.
		uniformMotionTime -= Time.deltaTime;
		if(uniformMotionTime <= 0){
			if(accelOrDecel == true){
				speed += Time.deltaTime * Define.trains_accel[type];
				if(speed >= Define.trains_speed[type]){
					uniformMotionTime = Define.trains_uniformMoveTime[type];
					accelOrDecel = !accelOrDecel;
				}
			}else{
				speed -= Time.deltaTime * Define.trains_accel[type];
				if(speed <= 0){
					speed = 0;
					uniformMotionTime = Define.trains_uniformStopTime[type];
					accelOrDecel = !accelOrDecel;
				}
			}
		}

		level = speed / speedMax;

		this.setTrainPos();
	}
	
	public void moveTarget(){
		
		// Lerp closes a fraction deltaTime*5 of the gap each frame; at 60 fps that is about 8%,
		// which gives a smooth approach.
		speed = Mathf.Lerp(speed, level*speedMax, Time.deltaTime * 5f);

		this.setTrainPos();
	}
	
	public void moveTargetAccel(){
		// Raises level to the next quarter step above it. An exact step moves up one, so 0.25
		// becomes 0.5; 0.3 also becomes 0.5.
		if(level < 0.25f){
			level = 0.25f;
		}else if(level < 0.50f){
			level = 0.50f;
		}else if(level < 0.75f){
			level = 0.75f;
		}else{
			level = 1f;
		}
	}
	
	public void moveTargetDecel(){
		if(level > 0.75f){
			level = 0.75f;
		}else if(level > 0.50f){
			level = 0.50f;
		}else if(level > 0.25f){
			level = 0.25f;
		}else{
			level = 0f;
		}
	}
	
	public void setTrainPos(){
		
		if(isLoop == true){
			// Train moving...
			delta2 = Time.deltaTime * this.speed;

			for(int i=0; i<trainCount; i++){
				trainsPosIdxFloat[i] += delta2;
				// A loop wraps the index. For example, with 50 sections, 49.8 + 0.5 = 50.3 becomes
				// 0.3.
				trainsPosIdxFloat[i] %= sections.Length;
				setPositionAndRotation(trainsPosIdxFloat[i], trainBoxes[i]);
			}
		}else{

			delta2 = Time.deltaTime * this.speed;
			
			for(int i=0; i<trainCount; i++){
				if (direction == true) {
					trainsPosIdxFloat [i] += delta2;
				} else {
					trainsPosIdxFloat [i] -= delta2;
				}
				trainsPosIdx[i] = (int)trainsPosIdxFloat[i];
			}
			
			// At either end the cars are not repositioned this frame; the direction flips and the
			// cars are pulled back by what they ran past the end, so no index goes out of range.
			float overrun = 0f;
			// Car 0 leads going forward and the last car leads going back. For example, with 50
			// sections, car 0 at 49.2 truncates to 49, so the train turns and every car moves back
			// 0.2, which puts car 0 at 49.0.
			if(direction == true && trainsPosIdx[0] >= sections.Length-1){
				direction = false;
				overrun = trainsPosIdxFloat[0] - (sections.Length-1);
			}else if(direction == false && trainsPosIdx[trainCount-1] <= 0){
				direction = true;
				overrun = Mathf.Min(trainsPosIdxFloat[trainCount-1], 0f);
			}else{
				for(int i=0; i<trainCount; i++){
					setPositionAndRotation(trainsPosIdxFloat[i], trainBoxes[i]);
				}
			}
			for(int i=0; i<trainCount; i++){
				trainsPosIdxFloat[i] -= overrun;
			}
		}
	}
	
	
	private Vector3 vec;
	private Vector3 vecTo;
	private Vector3 vecFrom;
	private float delta2;

	private void setPositionAndRotation(float countFloat, GameObject target){

		int count = (int)countFloat;
		// The integer part picks the section, and the fractional part moves the car that far along
		// the section's unit direction. The height is fixed at trainHeight.
		float point = countFloat - count;
		
		target.transform.position = new Vector3(this.sections[count].center.x, this.trainHeight, this.sections[count].center.z) + this.sections[count].direction * point;

		if(count == 0){
			vecTo = new Vector3(this.sections[count+1].center.x, this.trainHeight, this.sections[count+1].center.z) + this.sections[count+1].direction * point;
			vecFrom = new Vector3(this.sections[count].center.x, this.trainHeight, this.sections[count].center.z) + this.sections[count].direction * point;
			vec = vecTo - vecFrom;
		}else{
			vecTo = new Vector3(this.sections[count].center.x, this.trainHeight, this.sections[count].center.z) + this.sections[count].direction * point;
			vecFrom = new Vector3(this.sections[count-1].center.x, this.trainHeight, this.sections[count-1].center.z) + this.sections[count-1].direction * point;
			vec = vecTo - vecFrom;
		}
		
		// This turns the heading 90 degrees about Y before LookRotation, so the car's local X axis
		// lies along the track; the collider's 10-unit length is also along X.
		vec = new Vector3(vec.z, vec.y, -vec.x);

		target.transform.rotation = Quaternion.LookRotation(vec);
		
	}

	public void addTunnel(GameObject rail, Vector3 p, Quaternion q) {
		// A tunnel is added only when the rail belongs to this train, and it is parented so that
		// destory removes it too.
		if (rail.transform.parent.gameObject == myGameObject) {
			GameObject tunnel = (GameObject)GameObject.Instantiate (
				Resources.Load ("Prefabs/tunnel_2"), p, q);
			tunnel.transform.parent = myGameObject.transform;
			this.tunnels.Add (tunnel);
		}
	}
	
	private void createSections (List<Vector3> positions) {
		sections = new Section[positions.Count];
		
		for(int i=0; i<positions.Count; i++){
			sections[i].positions = new Vector3[2];
			sections[i].touchPositions = new Vector3[2];
		}
		
		for (int i = 0; i < positions.Count; i++) {
			sections [i].center = positions [i];
		}
		
		for (int i = 0; i < positions.Count; i++){
			
			if(i == 0){
				sections[i].direction = sections[i+1].center - sections[i].center;
			}else if(i == positions.Count-1){
				sections[i].direction = sections[i].center - sections[i-1].center;
			}else{
				// The end points use a one-sided difference, and the inner points use the
				// neighbors on both sides, which smooths the heading at bends.
				sections[i].direction = sections[i+1].center - sections[i-1].center;
			}
			sections[i].direction.y = 0f;
			sections[i].direction.Normalize();
			
			// This gives the horizontal perpendicular. For example, a center at the origin with
			// direction (0,0,1) gives v = (1,0,0), edges at x = ±1 and touch points at x = ±4.
			Vector3 v = Quaternion.AngleAxis(90f, Vector3.up) * sections[i].direction;
			float width = 2f;
			sections[i].positions[0] = sections[i].center - v * width/2f;
			sections[i].positions[1] = sections[i].center + v * width/2f;
			
			sections[i].touchPositions[0] = sections[i].center - v * width*2f;
			sections[i].touchPositions[1] = sections[i].center + v * width*2f;
		}
	}
	
	private void createMesh () {
		// Each section gets two copies of its edge pair, with v = 0 and v = 1, so each segment
		// quad can map the whole texture.
		var vertices = new Vector3[sections.Length*4];
		var touchVertices = new Vector3[sections.Length*4];
		var uv = new Vector2[sections.Length*4];
		var triangles = new int[(sections.Length-1)*2*3];
		
		for (int i = 0; i < sections.Length; ++i) {
			vertices[i*4  ] = sections[i].positions[0];
			vertices[i*4+1] = sections[i].positions[1];
			vertices[i*4+2] = sections[i].positions[0];
			vertices[i*4+3] = sections[i].positions[1];
			
			touchVertices[i*4  ] = sections[i].touchPositions[0];
			touchVertices[i*4+1] = sections[i].touchPositions[1];
			touchVertices[i*4+2] = sections[i].touchPositions[0];
			touchVertices[i*4+3] = sections[i].touchPositions[1];
			
			uv[i*4  ] = new Vector2(0f, 0f);
			uv[i*4+1] = new Vector2(1f, 0f);
			uv[i*4+2] = new Vector2(0f, 1f);
			uv[i*4+3] = new Vector2(1f, 1f);
		}
		
		int vertexId = 0;
		for (int i = 0; i < sections.Length-1; ++i) {
			// Each segment makes two triangles that join the v = 1 copies of section i to the v =
			// 0 copies of section i+1, giving (n-1)*2 triangles in all.
			triangles[vertexId++] = i*4 + 3;
			triangles[vertexId++] = i*4 + 2;
			triangles[vertexId++] = (i+1)*4;
			triangles[vertexId++] = (i+1)*4;
			triangles[vertexId++] = (i+1)*4+1;
			triangles[vertexId++] = i*4 + 3;
		}
		
		railLineGO2 = (GameObject)GameObject.Instantiate (Resources.Load ("Prefabs/EmptyPrefabForRail"), new Vector3 (0f, 1f, 0f), Quaternion.identity);
		railLineGO2.name = "Rail";
		railLineGO2.transform.parent = myGameObject.transform;

		// Reading .mesh gives this object its own mesh instance, so editing it leaves the prefab's
		// shared mesh unchanged.
		Mesh mesh = railLineGO2.GetComponent<MeshFilter>().mesh;
		mesh.vertices = vertices;
		mesh.uv = uv;
		mesh.triangles = triangles;
		mesh.RecalculateNormals();
		
		Mesh touchMesh = new Mesh();
		touchMesh.vertices = touchVertices;
		touchMesh.uv = uv;
		touchMesh.triangles = triangles;
	}
}
