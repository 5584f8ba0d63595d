/*
 * Rotates the object toward the raw gyroscope attitude, closing a fifth of the remaining angle
 * each frame to smooth out jitter.
 */
using UnityEngine;

public class CameraTrack1 : MonoBehaviour
{
    #region Constant Field

    private const float lowPassFilterFactor = 0.2f;

    #endregion

    #region Protected Method

    protected void Start()
    {
        Input.gyro.enabled = true;
        Input.gyro.updateInterval = 0.1f;
    }

    protected void Update()
    {
        transform.rotation = Quaternion.Slerp(transform.rotation, Input.gyro.attitude, lowPassFilterFactor);
    }

    #endregion
}
