/*
 * Drives three cameras: an orthographic main camera zoomed through fixed sizes, a drive camera
 * that follows and orbits the first box of the targeted train, and a camera-mode camera placed
 * around the world origin and aimed at this object. Update branches on the UI mode each frame. In
 * drive mode it eases the camera toward an offset stored in the box's local space and turns the
 * controller's movePosition into yaw and pitch orbits. Zoom methods pick a preset and tween toward
 * it with iTween, whose update callbacks write either the orthographic size or that local offset.
 * Start must run first, because every other method reads the controller or UI it looks up.
 */
using UnityEngine;

public class MoveCamera : MonoBehaviour
{
	private MainController main;
	private UIScript uiScript;

	public Camera mainCamera;
	public Camera driveModeCamera;
	public Camera cameraModeCamera;
	private Vector3 previousCameraTargetPosition;
	private Vector3 previousCameraTransformPosition;
	private Quaternion previousCameraTransformQuaternion;
	/// <summary>
	/// Zoom presets for the main camera; ZoomInCamera steps the index down and ZoomOutCamera steps
	/// it up, clamped to 0..3.
	/// </summary>
	private float[] normalModeOrthographicSizes = {55, 100, 160, 230};
	private int normalModeSizeIdx;

	/// <summary>
	/// Orbit distances for the drive camera. The index starts at 1 (80) and ChangeToDriveCamera
	/// resets it to 1.
	/// </summary>
	private float[] driveModeDistances = {40, 80, 120, 200};
	private int driveModeDistanceIdx = 1;
	/// <summary>
	/// Camera offset in the first train box's local space, so the camera's goal turns and moves
	/// with the box.
	/// </summary>
	private Vector3 driveModeCameraLocalTargetPosition;
	private Vector3 cameraToTargetPoint;

	public int cameraIndex = -1;
	/// <summary>
	/// Paired with cameraModeHeight by index in SelectSequentialCamera. A distance of -100 at a
	/// random angle lands on the same circle as 100, on the opposite side.
	/// </summary>
	private float[] cameraModeDistances = {0, 0, 0, -100};
	private float[] cameraModeHeight = {1, 150, 8, 20};

	void Start()
	{
		this.main = GameObject.Find("MainController").GetComponent<MainController>();
		this.uiScript = GameObject.Find("MyUI").GetComponent<UIScript>();
		
	}
	
	void Update()
	{
		// Normal mode does no per-frame camera work here. The drive branch moves the camera a
		// fraction of the way to its goal each frame, aims it at the box, and moves this object
		// onto the box as the orbit pivot.
		if ( this.uiScript.mode == UIScript.UI_MODE.NORMAL ) {

		} else if ( this.uiScript.mode == UIScript.UI_MODE.DRIVE ) {

			// 基本情報
			Vector3 targetPosition = 
				this.main.trains[this.main.cameraTarget].trainBoxes[0].transform.TransformPoint(this.driveModeCameraLocalTargetPosition);


			// cameraの位置補正
			this.driveModeCamera.transform.position = 
				Vector3.Lerp(
				    this.driveModeCamera.transform.position, 
					targetPosition, 
					1 * Time.deltaTime
				);
			
			// targetとcameraを見つめる
			this.driveModeCamera.transform.LookAt
				(this.main.trains[this.main.cameraTarget].trainBoxes[0].transform.position, Vector3.up);

			// target position
			this.transform.position = this.main.trains[this.main.cameraTarget].trainBoxes[0].transform.position;

			// main-cameraのmove情報を取得
			float yaw = 0;
			// yaw and pitch are in degrees per frame. Yaw is applied at 1x and pitch at 0.5x
			// around the pivot.
			float pitch = 0;

			// mouseの移動
			if ( yaw == 0 ) {
				yaw = this.main.movePosition.x;
			}
			// swipe
			if ( pitch == 0 ) {
				pitch = this.main.movePosition.y;
			}

			// Both bounds scale with the current camera-to-pivot distance but are compared with
			// the camera's world Y. For example, at distance 80 the limit is 72 and the lower
			// bound 4.
			float zoomLimit = Vector3.Distance(this.transform.position, this.driveModeCamera.transform.position) * 0.9f;
			float zoomLower = Vector3.Distance(this.transform.position, this.driveModeCamera.transform.position) * 0.05f;
			// Y is read before the yaw turn, which is safe because rotating around Vector3.up
			// leaves height unchanged.
			float cameraYPosition = this.driveModeCamera.transform.position.y;

			// 横に回転する場合
			if ( yaw != 0 ) {
				// localpositionの距離を保存しておく
				float camera2TargetMagnitude = this.driveModeCameraLocalTargetPosition.magnitude;

				// cameraの回転
				// targetのまわりを上方向に対して回転
				this.driveModeCamera.transform.RotateAround(this.transform.position, Vector3.up, yaw * 1.0f);


				// LocalPositionの修正
				this.driveModeCameraLocalTargetPosition = 
					this.main.trains[this.main.cameraTarget].trainBoxes[0].transform.InverseTransformPoint(this.driveModeCamera.transform.position);
				// The camera lags its Lerp goal, so the inverse-transformed position has the wrong
				// length. Rescaling to the saved magnitude keeps the new direction but the old
				// orbit radius, for example still 80.
				this.driveModeCameraLocalTargetPosition = 
					this.driveModeCameraLocalTargetPosition.normalized * camera2TargetMagnitude;
			}


			// 上下に回転する場合
			// targetとcameraの向きベクトル
			this.cameraToTargetPoint = this.transform.position - this.driveModeCamera.transform.position;

			// t2cの水平成分のベクトル
			Vector3 t2cHorizonVector = new Vector3(this.cameraToTargetPoint.x, 0.0f, this.cameraToTargetPoint.z);

			// t2cの垂直成分のベクトル
			Vector3 t2cVerticalHorizonVector = 
				Quaternion.AngleAxis(90, Vector3.up) * t2cHorizonVector; // t2cのHorizonにたいしてY軸で90度回転

			// The pitch axis is horizontal and perpendicular to the camera-to-pivot line, so
			// rotating around it tilts the camera over the pivot.
			if ( pitch != 0 ) {
				// With bounds 4 and 72, any pitch is applied while Y is strictly between them. At
				// or below 4 only pitch > 0 is applied, and at or above 72 only pitch < 0.
				if ( ( cameraYPosition <= zoomLower && pitch > 0) || 
				     ( zoomLower < cameraYPosition && cameraYPosition < zoomLimit) ||
				     ( zoomLimit <= cameraYPosition && pitch < 0)
				   ) {
					// localpositionの距離を保存しておく
					float camera2TargetMagnitude = this.driveModeCameraLocalTargetPosition.magnitude;

					// cameraの回転
					this.driveModeCamera.transform.RotateAround(this.transform.position, t2cVerticalHorizonVector, pitch * 0.5f);

					// LocalPositionの修正
					this.driveModeCameraLocalTargetPosition = 
						this.main.trains[this.main.cameraTarget].trainBoxes[0].transform.InverseTransformPoint(this.driveModeCamera.transform.position);
					// This rescales to the saved radius, as the yaw branch does.
					this.driveModeCameraLocalTargetPosition = 
						this.driveModeCameraLocalTargetPosition.normalized * camera2TargetMagnitude;
				}
			}
		
		} else if ( this.uiScript.mode == UIScript.UI_MODE.CAMERA ) {
			// This object eases toward the box. At 60 fps, 5 * deltaTime closes about 8% of the
			// gap per frame, and the camera looks at this smoothed point so it pans instead of
			// snapping.
			this.transform.position = 
				Vector3.Lerp(this.transform.position, this.main.trains[this.main.cameraTarget].trainBoxes[0].transform.position, 5 * Time.deltaTime);
			this.cameraModeCamera.transform.LookAt
				(this.transform.position, Vector3.up);
		}
	}

	/// <summary>
	/// Stores the pivot and the main camera's pose for CameraPositionLoad to restore.
	/// </summary>
	public void CameraPositionSave()
	{
		this.previousCameraTargetPosition = this.transform.position;
		this.previousCameraTransformQuaternion = this.mainCamera.transform.rotation;
		this.previousCameraTransformPosition = this.mainCamera.transform.position;
	}

	public void CameraPositionLoad()
	{
		this.mainCamera.transform.rotation = this.previousCameraTransformQuaternion;
		this.mainCamera.transform.position = this.previousCameraTransformPosition;
		this.transform.position = this.previousCameraTargetPosition;
	}

	/// <summary>
	/// In drive mode the current direction is kept and its length is tweened to a preset; in any
	/// other mode the main camera's orthographic size is tweened. At index 0 the index stays put
	/// but the tween still runs.
	/// </summary>
	public void ZoomInCamera()
	{
		if ( this.uiScript.mode == UIScript.UI_MODE.DRIVE ) {
			if ( this.driveModeDistanceIdx > 0 ) {
				this.driveModeDistanceIdx--;
			}
			
			// If the offset is zero, normalized gives zero, so the new offset stays zero.
			Vector3 newLocalTargetPosition = this.driveModeCameraLocalTargetPosition.normalized * this.driveModeDistances[this.driveModeDistanceIdx];
			// iTween calls the onupdate method by its name string over 0.4 s, so renaming
			// cb_iTweenUpdateForDriveMode breaks the zoom.
			iTween.ValueTo(this.gameObject, iTween.Hash(
				"from", this.driveModeCameraLocalTargetPosition, "to", newLocalTargetPosition, 
				"time", 0.4,
				"onupdate", "cb_iTweenUpdateForDriveMode",
				"easetype", "easeOutQuad"
			));
		} else {
			if ( this.normalModeSizeIdx > 0 ) {
				this.normalModeSizeIdx--;
			}
			
			float newSize = this.normalModeOrthographicSizes[this.normalModeSizeIdx];

			iTween.ValueTo(this.gameObject, iTween.Hash(
				"from", this.mainCamera.orthographicSize, "to", newSize, 
				"time", 0.4,
				"onupdate", "cb_iTweenUpdateForNomarlMode",
				"easetype", "easeOutQuad"
			));
		}
	}


	/// <summary>
	/// Mirrors ZoomInCamera, stepping toward larger presets and stopping at the last index.
	/// </summary>
	public void ZoomOutCamera()
	{
		if ( this.uiScript.mode == UIScript.UI_MODE.DRIVE ) {
			if ( this.driveModeDistanceIdx < this.driveModeDistances.Length - 1) {
				this.driveModeDistanceIdx++;
			}

			Vector3 newLocalTargetPosition = this.driveModeCameraLocalTargetPosition.normalized * this.driveModeDistances[this.driveModeDistanceIdx];
			iTween.ValueTo(this.gameObject, iTween.Hash(
				"from", this.driveModeCameraLocalTargetPosition, "to", newLocalTargetPosition, 
				"time", 0.4,
				"onupdate", "cb_iTweenUpdateForDriveMode",
				"easetype", "easeOutQuad"
			));
		} else {
			if ( this.normalModeSizeIdx < this.normalModeOrthographicSizes.Length - 1) {
				this.normalModeSizeIdx++;
			}
			
			float newSize = this.normalModeOrthographicSizes[this.normalModeSizeIdx];

			iTween.ValueTo(this.gameObject, iTween.Hash(
				"from", this.mainCamera.orthographicSize, "to", newSize, 
				"time", 0.4,
				"onupdate", "cb_iTweenUpdateForNomarlMode",
				"easetype", "easeOutQuad"
			));
		}

	}

	// tween update callback
	private void cb_iTweenUpdateForNomarlMode(float value)
	{
		this.mainCamera.orthographicSize = value;
	}

	// tween update callback
	private void cb_iTweenUpdateForDriveMode(Vector3 value)
	{
		// The drive branch in Update reads this offset each frame, so the Lerp smooths further on
		// top of the tween.
		this.driveModeCameraLocalTargetPosition = value;
	}

	/// <summary>
	/// Exactly one of the three cameras ends up enabled.
	/// </summary>
	public void ChangeToMainCamera()
	{
		this.mainCamera.enabled = true;
		this.driveModeCamera.enabled = false;
		this.cameraModeCamera.enabled = false;
	}

	public void ChangeToDriveCamera()
	{
		this.mainCamera.enabled = false;
		this.driveModeCamera.enabled = true;
		this.cameraModeCamera.enabled = false;

		// Resets the offset in the box's local space, about 51 units from the box.
		this.driveModeCameraLocalTargetPosition = new Vector3(50, 10, 0);

		Vector3 targetPosition = 
				this.main.trains[this.main.cameraTarget].trainBoxes[0].transform.TransformPoint(this.driveModeCameraLocalTargetPosition);

		// Snapping the camera onto its goal keeps the first drive-mode frames from gliding in from
		// the old spot.
		this.driveModeCamera.transform.position = targetPosition;
		this.driveModeCamera.fieldOfView = 60;

		// The next zoom steps from the 80 preset.
		this.driveModeDistanceIdx = 1;
	}

	public void ChangeToCameraCamera()
	{
		this.mainCamera.enabled = false;
		this.driveModeCamera.enabled = false;
		this.cameraModeCamera.enabled = true;	
	}

	/// <summary>
	/// Distance and height are drawn independently, so any of the 16 pairs can come out. For
	/// example, distance -100 at angle 0 with height 150 gives (-100, 150, 0).
	/// </summary>
	public void SelectRandomCamera()
	{
		float distancePosition = this.cameraModeDistances[Random.Range(0, this.cameraModeDistances.Length)];
		float anglePosition = Random.Range(0, 2*Mathf.PI);
		float heightPosition = this.cameraModeHeight[Random.Range(0, this.cameraModeHeight.Length)];

		this.cameraModeCamera.transform.position = 
			new Vector3(distancePosition * Mathf.Cos(anglePosition), heightPosition, distancePosition * Mathf.Sin(anglePosition));
	}

	/// <summary>
	/// cameraIndex starts at -1, so the first call uses pair 0 (distance 0, height 1) and the fifth
	/// wraps back to it. Only the angle is random.
	/// </summary>
	public void SelectSequentialCamera()
	{
		this.cameraIndex ++;
		if ( this.cameraIndex >= this.cameraModeDistances.Length ) {
			this.cameraIndex = 0;
		}
		float distancePosition = this.cameraModeDistances[this.cameraIndex];
		float anglePosition = Random.Range(0, 2*Mathf.PI);
		float heightPosition = this.cameraModeHeight[this.cameraIndex];
		
		this.cameraModeCamera.transform.position = 
			new Vector3(distancePosition * Mathf.Cos(anglePosition), heightPosition, distancePosition * Mathf.Sin(anglePosition));
	}
}
