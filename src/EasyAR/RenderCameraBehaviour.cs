/*
 * Concrete render-camera component with no behaviour beyond RenderCameraBaseBehaviour.
 */
using UnityEngine;

namespace EasyAR
{
    public class RenderCameraBehaviour : RenderCameraBaseBehaviour
    {
    }
}
