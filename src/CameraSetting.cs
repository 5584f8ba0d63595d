using System.Collections;
using System.Collections.Generic;
using UnityEngine;



/// <summary>
/// 相机配置文件，获取相机参数，进行相机相关初始化
/// </summary>
public class CameraSetting : MonoBehaviour
{
    /// <summary>
    /// 相机的类型
    /// </summary>
    public int Camertype;
    /// <summary>
    /// 相机的每秒帧数
    /// </summary>
    public int CamerFPS;
    /// <summary>
    /// 相机的宽
    /// </summary>
    public int CamerWidth;
    /// <summary>
    /// 相机的高
    /// </summary>
    public int CamerHeight;



    private WebCamTexture webCamTexture;

    private WebCamDevice[] mWebCamDevices;

    private bool isDebug;
    private bool isNeedSetCamera = true;
    private int appliedRotationAngle = 0;

    void Start()
    {

        isDebug = gameObject.GetComponentInParent<CameraTrack>().isDebug;

        StartCoroutine(initWebCamera());
    }





    IEnumerator initWebCamera()
    {

        // Waits for the camera permission prompt. If it is refused, no texture is made,
        // webCamTexture stays null, and the stop, pause and start methods do nothing.
        yield return Application.RequestUserAuthorization(UserAuthorization.WebCam);

        if (Application.HasUserAuthorization(UserAuthorization.WebCam))
        {

            mWebCamDevices = WebCamTexture.devices;

            // Camertype is an index into WebCamTexture.devices, so it must be below the number of
            // cameras on the device.
            string deviceName = mWebCamDevices[Camertype].name;


            webCamTexture = new WebCamTexture(deviceName);
            webCamTexture.requestedFPS = CamerFPS;
            webCamTexture.requestedHeight = CamerHeight;
            webCamTexture.requestedWidth = CamerWidth;

            GetComponent<MeshRenderer>().material.mainTexture = webCamTexture;

            webCamTexture.Play();

        }


    }

    void Update()
    {

        // Runs once the texture reports a real size above 200 pixels. It then switches itself off,
        // and StartWebCamera turns it back on.
        if (isNeedSetCamera && webCamTexture != null && webCamTexture.width > 200 && webCamTexture.height > 200)
        { 
            // Scales the quad to the frame's pixel size. Negative x mirrors it; y is flipped
            // unless the frame is already vertically mirrored.
            gameObject.transform.localScale = new Vector3(webCamTexture.width * -1, webCamTexture.height * (webCamTexture.videoVerticallyMirrored ? 1 : -1), 1f);
            // Field of view is 2·atan(half height / distance) in degrees, less 1. For a height of
            // 720 at z = 360, atan(1) = 45°, giving 89°.
            gameObject.GetComponentInParent<Camera>().fieldOfView = Mathf.Atan(webCamTexture.height / 2f / gameObject.transform.localPosition.z) * Mathf.Rad2Deg * 2f - 1;
            // Turns the quad by the rotation the frames report, about its forward axis, less the
            // turn already applied.
            gameObject.transform.localRotation *= Quaternion.AngleAxis(webCamTexture.videoRotationAngle - appliedRotationAngle, Vector3.forward);
            appliedRotationAngle = webCamTexture.videoRotationAngle;
            isNeedSetCamera = webCamTexture.width < 200 && webCamTexture.height < 200;
        }

    }


    public void StopWebCamera()
    {

        if (webCamTexture != null)
        {

            webCamTexture.Stop();

        }

    }

    public void PauseWebCamera()
    {

        if (webCamTexture != null)
        {

            if (webCamTexture.isPlaying)
            {

                webCamTexture.Pause();
            }


        }


    }



    public void StartWebCamera()
    {

        if (webCamTexture != null)
        {

            webCamTexture.Play();

            isNeedSetCamera = true;

        }


    }



}
