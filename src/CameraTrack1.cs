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

        Vector3 gravity = Input.gyro.gravity;
        Vector3 rotationRate = Input.gyro.rotationRate;
        Vector3 rotationRateUnbiased = Input.gyro.rotationRateUnbiased;
        Input.gyro.updateInterval = 0.1f;

        Vector3 userAcceleration = Input.gyro.userAcceleration;

    }

    protected void Update()
    {
        // Each frame moves 20% of the way toward the raw attitude, which smooths jitter. The
        // attitude is not converted to Unity axes here.
        transform.rotation = Quaternion.Slerp(transform.rotation, Input.gyro.attitude, lowPassFilterFactor);
    }

    #endregion
}
