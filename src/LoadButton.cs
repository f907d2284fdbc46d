/*
 * Fills one save-slot button from a metadata dictionary, which arrives either parsed from a server
 * list or read from a local JSON file. setData copies the timestamp and camera size, shows the
 * inner panel, fills the title, size and local-time labels, then loads a thumbnail. Local
 * thumbnails come from persistentDataPath/<utcDateTimeStr>.png; server thumbnails come through the
 * loadThumbnailServer coroutine. setEmpty greys and disables the button instead. actionButton
 * passes the timestamp, camera size and source flag to UIScript.actionLoadButton on MyUI.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using MiniJSON;
using System.Globalization;

public class LoadButton : MonoBehaviour {

	public string utcDateTimeStr;
	public bool isServerData;
	public float orthographicSize;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void setServerData( Dictionary<string,object> meta ){
		isServerData = true;
		setData (meta);
	}
	
	public void setLocalData( string metaFilePath ){
		
		MyDebug.Log ("setData:" + metaFilePath);
		isServerData = false;
		// JSON読み取り
		Dictionary<string,object> meta = Json.Deserialize (File.ReadAllText (metaFilePath, Encoding.UTF8)) as Dictionary<string,object>;
		setData (meta);
	}
	// サムネイルjsonを設置する
	public void setData( Dictionary<string,object> meta ){
		// The timestamp string keys both the local PNG file name and the server URL, and is the
		// value handed on by actionButton.
		utcDateTimeStr = (string)meta["utcDateTimeStr"];
		object tmpCameraSize = meta["cameraSize"];
		// The JSON deserializer may box a number as double or as long, so both are unboxed to
		// float; any other type throws InvalidCastException.
		orthographicSize = (tmpCameraSize is double ? (float)(double)tmpCameraSize:(float)(long)tmpCameraSize);
		transform.Find ("Button").GetComponent<UIButton> ().enabled = true;
		transform.Find ("Button").GetComponent<UISprite> ().color = Color.white;
		NGUITools.SetActive( transform.Find ("Button/Empty").gameObject, false );
		NGUITools.SetActive( transform.Find ("Button/ButtonInner").gameObject, true );
		// Drops the first three characters of the title; a title shorter than three characters
		// throws ArgumentOutOfRangeException.
		transform.Find ("Button/ButtonInner/title").GetComponent<UILabel> ().text = ((string)meta["title"]).Substring(3);
		string sizeStr;
		if(MyUtility.isJP()){
			sizeStr = String.Format("データサイズ(線路:{0} 置物:{1})",
			             (int)(long)meta["trackLength"], (int)(long)meta["objectNumber"]);
		}else{
			sizeStr = String.Format("Filesize(Tracks:{0} Objects:{1})",
			                           (int)(long)meta["trackLength"], (int)(long)meta["objectNumber"]);
		}
		transform.Find ("Button/ButtonInner/info").GetComponent<UILabel> ().text = 
			sizeStr;
		DateTime dtUTC;
		// Expects 17 digits with milliseconds; on failure dtUTC stays DateTime.MinValue and is
		// still displayed.
		if (DateTime.TryParseExact(utcDateTimeStr,"yyyyMMddHHmmssfff", null, DateTimeStyles.None, out dtUTC)) {
		}
		// ローカル時間へ
		DateTime dtLocal = TimeZone.CurrentTimeZone.ToLocalTime (dtUTC);
		// ToLocalTime treats the unspecified-kind parse result as UTC, so the label shows the save
		// time in the device's zone.
		transform.Find ("Button/ButtonInner/datetime").GetComponent<UILabel> ().text = 
			dtLocal.ToString ("yyyy-MM-dd HH:mm:ss");

		if( isServerData ){
			StartCoroutine("loadThumbnailServer", utcDateTimeStr);
		}else{
			
			UITexture uITex = transform.Find ("Button/ButtonInner/image_bg/image").GetComponent<UITexture> ();
			string basePath = Application.persistentDataPath;
			// PNG読み取り
			string pngPath = basePath + "/" + utcDateTimeStr + ".png";
			// Throws if the PNG for this timestamp is not in persistentDataPath.
			byte[] pngRead = File.ReadAllBytes (pngPath);
			
			// Texture2D変換
			Texture2D tex = new Texture2D (0, 0);
			// LoadImage resizes the placeholder 0x0 texture to the PNG's own dimensions.
			tex.LoadImage (pngRead);
			MyDebug.Log ("w:"+tex.width+"  h:"+tex.height);
			int h = 180;
			// Height is fixed at 180 and width keeps the aspect ratio with integer division; for
			// example, a 320x240 image gives 320*180/240 = 240.
			int w = tex.width * h / tex.height;
			uITex.mainTexture = tex;
			uITex.SetDimensions(w, h);


		}

	}
	private IEnumerator loadThumbnailServer(string utcDateTimeStr) {
		string url = "http://thumbnails.example/png/" + utcDateTimeStr + ".png";
		MyDebug.Log ("url:" + url);
		WWW www = new WWW(url);
		yield return www;
		
		// On a download error only a log line is written and the image widget keeps whatever
		// texture it had.
		if (www.error != null) {
			MyDebug.Log("WWW Error: "+ www.error);
		} else {
			UITexture uITex = transform.Find ("Button/ButtonInner/image_bg/image").GetComponent<UITexture> ();
			Texture2D tex = www.texture;
			MyDebug.Log ("w:"+tex.width+"  h:"+tex.height);
			int h = 180;
			int w = tex.width * h / tex.height;
			uITex.mainTexture = tex;
			uITex.SetDimensions(w, h);
		}
	}

	/// <summary>
	/// Shows the "no data" label in the device language, greys the sprite and disables UIButton so
	/// the slot cannot be pressed.
	/// </summary>
	public void setEmpty() {
		transform.Find ("Button").GetComponent<UIButton> ().enabled = false;
		transform.Find ("Button").GetComponent<UISprite> ().color = new Color(0.8235294f,0.8235294f,0.8235294f,1f);
		NGUITools.SetActive( transform.Find ("Button/Empty").gameObject, true );
		if (MyUtility.isJP ()) {
			transform.Find ("Button/Empty").GetComponent<UILabel> ().text = "データがありません";
		} else {
			transform.Find ("Button/Empty").GetComponent<UILabel> ().text = "No data";
		}
		NGUITools.SetActive( transform.Find ("Button/ButtonInner").gameObject, false );
	}

	public void actionButton() {
		// Sends the values last stored by setData.
		GameObject.Find ("MyUI").GetComponent<UIScript>().actionLoadButton (utcDateTimeStr, orthographicSize, isServerData);
	}
}
