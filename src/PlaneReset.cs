/*
 * Re-anchors this plane when a PLANE_RESET message arrives. It casts a ray from the main camera's
 * RealityPlane child along that child's up axis, and on a hit against the plane-sphere layer it
 * moves to the hit point and turns toward the camera. Update draws the last ray for debugging, and
 * OnGUI prints the transform only when debug is set.
 */
using UnityEngine;
using com.ootii.Messages;

public class PlaneReset : MonoBehaviour {
    private bool debug = false;

    void Awake()
    {
        MessageDispatcher.AddListener(MessageCode.PLANE_RESET, PLANE_RESET);
    }

    void OnDestroy()
    {
        MessageDispatcher.RemoveListener(MessageCode.PLANE_RESET, PLANE_RESET);
    }

    // Use this for initialization
    void Start () {
		
	}

    private Ray ray;
    // Update is called once per frame
    void Update () {
        Debug.DrawRay(ray.origin, ray.direction * 1000, Color.green);
    }

    public void PLANE_RESET(IMessage message)
    {
        Transform mainCamTransform = Camera.main.transform.Find("RealityPlane");
        ray = new Ray(mainCamTransform.position, mainCamTransform.up);
        RaycastHit hit;
        if(Physics.Raycast(ray,out hit, Camera.main.farClipPlane, LayerInfo.PlaneSphereMask))
        {
            transform.position = hit.point;
            transform.LookAt(Camera.main.transform);
            // The two extra turns, 90 degrees about local x and then 180 about local y, are
            // applied after LookAt, and their order matters.
            transform.Rotate(Vector3.right, 90);
            transform.Rotate(Vector3.up, 180);

            if (EffectManager.Instance.CurEffectGO!=null)
            {
                // Zeroing the effect's local position centres it on the moved plane.
                EffectManager.Instance.CurEffectGO.transform.localPosition = Vector3.zero;
            }
        }


    }

    protected void OnGUI()
    {
        if (!debug)
        {
            return;
        }
        GUILayout.Label("                            plane transform pos: " + transform.position);
        GUILayout.Label("                            plane transform.rotation: " + transform.rotation.eulerAngles);
    }
}
