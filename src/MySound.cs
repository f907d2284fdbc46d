/*
 * Plays background music and sound effects, stays alive across scene loads, and stores the music
 * and effect on/off flags in PlayerPrefs. Music goes through the AudioSource already on the
 * object. Start adds three more sources, for one-shot effects, ambient sounds and drive-mode
 * sounds, so stopping one group leaves the others playing. Effect methods return early while
 * effects are off. playSERailWrite, playSEEnv and playSEEnvDriveMode subtract Time.deltaTime on
 * each call, so their timing is per second only when they are called once per frame. playBGM1
 * hands its Play call to Update after a half-second countdown.
 */
using UnityEngine;

public class MySound : MonoBehaviour
{
	public bool isPlayBGM;
	public bool isPlaySE;
	private AudioSource seAudioSource;
	private AudioSource seEnvAudioSource;
	private AudioSource seDriveAudioSource;


	public AudioClip bgm1;
	public AudioClip bgm2;
	public AudioClip se_btn_common;
	public AudioClip se_btn_trash;
	public AudioClip se_btn_zoomin;
	public AudioClip se_btn_zoomout;
	public AudioClip se_drivemode_accel;
	public AudioClip se_drivemode_brake;
	public AudioClip se_rail_write;
	public AudioClip se_rail_add;
	public AudioClip se_train_add;

	public AudioClip[] se_envs;

	public AudioClip[] se_tree_adds;
	public AudioClip se_tree_delete;

	public AudioClip[] se_building_adds;

	public AudioClip[] se_waters;

	public AudioClip se_drivemode_start;
	public AudioClip se_drivemode_stop_bullet;
	public AudioClip se_drivemode_stop_train;

	public AudioClip se_camera_shutter1;

	/// <summary>
	/// Pending delayed start for bgm1, counted down in Update and cleared by stopBGM.
	/// </summary>
	private bool playBGM1Wait;
	private float playBGM1WaitTimer;

	/// <summary>
	/// Countdown before the next rail-write sound. It starts at 0.3 s and is reset to the clip
	/// length after each play.
	/// </summary>
	private float seRailWriteSoundTime = 0.3f;
	/// <summary>
	/// First ambient sound after 15 s of calls; after that, a random wait of 15 to 30 s.
	/// </summary>
	private float seEnvSoundTime = 15.0f;
	/// <summary>
	/// Public, but reset to 8 after every play or stop.
	/// </summary>
	public float seEnvSoundTimeDriveMode = 8.0f;

	void Awake()
	{
		// Keeps this object and its audio sources across scene loads.
		DontDestroyOnLoad(this);
	}

	void Start()
	{
		// A missing key reads as 1, so sound defaults to on; any value above 0 counts as on.
		int prefKeySound = PlayerPrefs.GetInt("prefKeySound", 1);
		if ( prefKeySound > 0 ) {
			this.isPlayBGM = true;
		} else {
			this.isPlayBGM = false;
		}

		int prefKeySE = PlayerPrefs.GetInt("prefKeySE", 1);
		if ( prefKeySE > 0 ) {
			this.isPlaySE = true;
		} else {
			this.isPlaySE = false;
		}

		// Music calls use GetComponent<AudioSource>(), which returns the first AudioSource on the
		// object. The music source must therefore already be attached before these three are
		// added.
		this.seAudioSource = this.gameObject.AddComponent<AudioSource>();
		this.seEnvAudioSource = this.gameObject.AddComponent<AudioSource>();
		this.seDriveAudioSource = this.gameObject.AddComponent<AudioSource>();
	}

	void Update()
	{
		// Play fires on the first frame the timer is below zero, so slightly more than 0.5 s after
		// playBGM1.
		if ( this.playBGM1Wait ) {
			if ( this.playBGM1WaitTimer < 0 ) {
				this.playBGM1Wait = false;
				this.GetComponent<AudioSource>().Play();
			} else {
				this.playBGM1WaitTimer -= Time.deltaTime;
			}
		}
	}

	/// <summary>
	/// Only stores and saves the flag. Music already playing is not stopped here.
	/// </summary>
	public void setIsPlayBGM(bool setValue)
	{
		this.isPlayBGM = setValue;

		if ( this.isPlayBGM ) {
			PlayerPrefs.SetInt("prefKeySound", 1);
			PlayerPrefs.Save();
		} else {
			PlayerPrefs.SetInt("prefKeySound", 0);
			PlayerPrefs.Save();
		}
	}

	public void setIsPlaySE(bool setValue)
	{
		this.isPlaySE = setValue;

		if ( this.isPlaySE ) {
			PlayerPrefs.SetInt("prefKeySE", 1);
			PlayerPrefs.Save();
		} else {
			PlayerPrefs.SetInt("prefKeySE", 0);
			PlayerPrefs.Save();
		}
	}

	// BGM
	public void playBGM1()
	{
		if ( ! this.isPlayBGM ) {
			return;
		}

		this.GetComponent<AudioSource>().clip = this.bgm1;
		this.GetComponent<AudioSource>().loop  = true;

		// Play is deferred to Update instead of being called now.
		this.playBGM1Wait = true;
		this.playBGM1WaitTimer = 0.5f;
	}

	// BGM
	public void playBGM2()
	{
		if ( ! this.isPlayBGM ) {
			return;
		}

		this.GetComponent<AudioSource>().clip = this.bgm2;
		this.GetComponent<AudioSource>().loop = true;

		this.GetComponent<AudioSource>().Play();
	}

	// BGM
	public void stopBGM()
	{
		// Clearing the wait keeps a pending bgm1 start from beginning after the stop.
		this.playBGM1Wait = false;
		this.GetComponent<AudioSource>().Stop();
	}

	public void playSEBtnCommon()
	{
		if ( ! this.isPlaySE ) {
			return;
		}

		// PlayOneShot lets overlapping effects share this one source.
		this.seAudioSource.PlayOneShot( this.se_btn_common );
	}

	public void playSEBtnTrash()
	{
		if ( ! this.isPlaySE ) {
			return;
		}
		
		this.seAudioSource.PlayOneShot( this.se_btn_trash );
	}

	public void playSEBtnZoomIn()
	{
		if ( ! this.isPlaySE ) {
			return;
		}
		
		this.seAudioSource.PlayOneShot( this.se_btn_zoomin );
	}

	public void playSEBtnZoomOut()
	{
		if ( ! this.isPlaySE ) {
			return;
		}
		
		this.seAudioSource.PlayOneShot( this.se_btn_zoomout );
	}

	public void playSERailWrite()
	{
		if ( ! this.isPlaySE ) {
			return;
		}

		// The timer counts down only while effects are on. At 60 fps the first sound comes after
		// about 18 calls; after that it waits one clip length, so the sounds run back to back
		// without stacking.
		this.seRailWriteSoundTime -= Time.deltaTime;
		if ( this.seRailWriteSoundTime <= 0 ) {
			this.seAudioSource.PlayOneShot( this.se_rail_write );
			this.seRailWriteSoundTime = this.se_rail_write.length;	
		}
	}

	public void playSERailAdd()
	{
		if ( ! this.isPlaySE ) {
			return;
		}
		
		this.seAudioSource.PlayOneShot( this.se_rail_add );
	}

	public void playSETrainAdd()
	{
		if ( ! this.isPlaySE ) {
			return;
		}
		
		this.seAudioSource.PlayOneShot( this.se_train_add );
	}

	public void playSEDriveModeAccel()
	{
		if ( ! this.isPlaySE ) {
			return;
		}
		
		this.seAudioSource.PlayOneShot( this.se_drivemode_accel );
	}

	public void playSEDriveModeBrake()
	{
		if ( ! this.isPlaySE ) {
			return;
		}
		
		this.seAudioSource.PlayOneShot( this.se_drivemode_brake );
	}

	public void playSEObjectTreeAdd()
	{
		if ( ! this.isPlaySE ) {
			return;
		}
		
		// Random.Range with ints excludes the upper bound, so any index is valid; the array needs
		// at least one clip.
		this.seAudioSource.PlayOneShot( this.se_tree_adds[ Random.Range( 0, this.se_tree_adds.Length) ] );
	}

	public void playSEObjectTreeDelte()
	{
		if ( ! this.isPlaySE ) {
			return;
		}
		
		this.seAudioSource.PlayOneShot( this.se_tree_delete );
	}

	public void playSEObjectBuildingAdd()
	{
		if ( ! this.isPlaySE ) {
			return;
		}
		
		this.seAudioSource.PlayOneShot( this.se_building_adds[ Random.Range( 0, this.se_building_adds.Length) ] );
	}

	public void playSEObjectWater()
	{
		if ( ! this.isPlaySE ) {
			return;
		}
		
		this.seAudioSource.PlayOneShot( this.se_waters[ Random.Range( 0, this.se_waters.Length) ] );
	}

	public void playSECameraShutter1()
	{
		if ( ! this.isPlaySE ) {
			return;
		}
		
		this.seAudioSource.PlayOneShot( this.se_camera_shutter1 );
	}

	public void stopSE()
	{
		this.seAudioSource.Stop();

		// Resetting to 0.3 makes the next drag wait again before its first sound.
		this.seRailWriteSoundTime = 0.3f;
	}

	public void playSEEnv()
	{
		// The timer keeps running while effects are off. After a long pause it is already
		// negative, so turning effects on plays on the next call.
		this.seEnvSoundTime -= Time.deltaTime;
		if ( this.seEnvSoundTime <= 0 && this.isPlaySE ) {
			int idx = Random.Range(0, this.se_envs.Length);
			this.seEnvAudioSource.PlayOneShot( this.se_envs[idx] );
			this.seEnvSoundTime = Random.Range(15.0f, 30.0f);
		}
	}

	public void stopSEEnv()
	{
		this.seEnvAudioSource.Stop();
		this.seEnvSoundTime = 15.0f;
	}

	public void playSEEnvDriveMode()
	{
		this.seEnvSoundTimeDriveMode -= Time.deltaTime;
		if ( this.seEnvSoundTimeDriveMode <= 0 && this.isPlaySE ) {
			// Drive mode always uses the first ambient clip, on a fixed 8-second cycle.
			this.seEnvAudioSource.PlayOneShot( this.se_envs[0] );
			this.seEnvSoundTimeDriveMode = 8.0f;
		}
	}
	
	public void stopSEEnvDriveMode()
	{
		this.seEnvAudioSource.Stop();
		this.seEnvSoundTimeDriveMode = 8.0f;
	}

	public void PlaySeDrivemodeStart()
	{
		// Stopping first, even when effects are off, ends the previous drive sound, so this source
		// plays only one at a time.
		this.seDriveAudioSource.Stop();
		if ( ! this.isPlaySE ) {
			return;
		}
		
		this.seDriveAudioSource.PlayOneShot( this.se_drivemode_start );
	}

	public void PlaySeDrivemodeStopBullet()
	{
		this.seDriveAudioSource.Stop();
		if ( ! this.isPlaySE ) {
			return;
		}
		
		this.seDriveAudioSource.PlayOneShot( this.se_drivemode_stop_bullet );
	}

	public void PlaySeDrivemodeStopTrain()
	{
		this.seDriveAudioSource.Stop();
		if ( ! this.isPlaySE ) {
			return;
		}
		
		this.seDriveAudioSource.PlayOneShot( this.se_drivemode_stop_train );
	}

	public void stopSEDrive()
	{
		this.seDriveAudioSource.Stop();
	}
}
