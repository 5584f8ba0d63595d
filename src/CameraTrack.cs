/*
 * Drives the camera's orientation from the device gyroscope. Start turns on the gyro and records
 * the camera's starting local rotation. When the device reports a gyroscope, Update rebuilds the
 * rotation each frame from the converted attitude, tilted and offset by a stored yaw. An
 * ASSETBUNDLE_DOWNLOADED message triggers ResetRotation, which stores the current attitude as that
 * yaw reference. The listener is added in Awake and removed on destroy.
 */
using UnityEngine;
using DG.Tweening;
using com.ootii.Messages;

/// <summary>
/// 全景相机控制
/// </summary>
public class CameraTrack : MonoBehaviour {

	public bool isDebug = false;
	Gyroscope gyro;
	
	bool supportsGyro = false;

	Quaternion orgiQuaternion;

	Quaternion cameraInitQuaternion;
	
	private float lasttime;

	public Vector3 debugGro = new Vector3 (0f, 0f, 0f);

	void Awake(){
		MessageDispatcher.AddListener(MessageCode.ASSETBUNDLE_DOWNLOADED, ASSETBUNDLE_DOWNLOADED);
	}

	void OnDestroy(){
		MessageDispatcher.RemoveListener(MessageCode.ASSETBUNDLE_DOWNLOADED, ASSETBUNDLE_DOWNLOADED);
	}

	void ASSETBUNDLE_DOWNLOADED(IMessage message){
		ResetRotation ();
		// Applies the converted attitude right after the reset, which replaces the restored start
		// rotation until the next Update.
		transform.localRotation = GyroToUnity (Input.gyro.attitude);
	}

    // Use this for initialization
    void Start()
    {
        supportsGyro = SystemInfo.supportsGyroscope;



        gyro = Input.gyro;

        Input.gyro.enabled = true;
        Input.compensateSensors = true;
        Input.gyro.updateInterval = 0.1f;

        cameraInitQuaternion = gameObject.transform.localRotation;
    }
	
	// Update is called once per frame
	void Update ()
	{
		if (supportsGyro) {

			// Only the yaw of the reference that ResetRotation captured is used; subtracting it
			// makes the heading at the time of the reset read as zero.
			Vector3 orgiEuler = orgiQuaternion.eulerAngles;
			Quaternion tilt = Quaternion.Euler (75f, 0f, 0f);
			Quaternion rotated = tilt * GyroToUnity (Input.gyro.attitude);
			Vector3 euler = rotated.eulerAngles;
			// Roll is forced to 0, so this path never tilts the view sideways.
			gameObject.transform.localRotation = Quaternion.Euler (new Vector3 (euler.x, euler.y - orgiEuler.y, 0f));

		}


    }

    protected void OnGUI()
    {
        GUI.skin.label.fontSize = (Screen.width / 40);
        GUILayout.Label("Orientation: " + Screen.orientation);
        GUILayout.Label("input.gyro.attitude: " + Input.gyro.attitude);
        GUILayout.Label("input.gyro.attitude eulerAngles: " + Input.gyro.attitude.eulerAngles);
        Quaternion t = GyroToUnity(Input.gyro.attitude);
        GUILayout.Label("input.gyro.attitude unity: " + t);
        GUILayout.Label("input.gyro.attitude eulerAngles unity: " + t.eulerAngles);
        GUILayout.Label("rotation: " + gameObject.transform.localRotation.eulerAngles);
    }



	/// <summary>
	/// 使用陀螺仪效果的时候每帧调用 用于设置相机角度
	/// </summary>
	void GyroModifyCamera()

	{
		transform.rotation = GyroToUnity (Input.gyro.attitude);



	}



	/// <summary>
	/// Negating z and w turns the device's right-handed attitude into Unity's left-handed frame.
	/// </summary>
	private static Quaternion GyroToUnity(Quaternion q)
	{
		return new Quaternion(q.x, q.y, -q.z, -q.w);
	}

    /// <summary>
    /// 重置视点位置
    /// </summary>
    void ResetRotation()
    {
        orgiQuaternion = GyroToUnity(Input.gyro.attitude);
        gameObject.transform.localRotation = cameraInitQuaternion;

        UIMessageTimer.OpenUI("ResetRotation() called :" + gameObject.transform.localRotation.eulerAngles, 3);
    }


}
