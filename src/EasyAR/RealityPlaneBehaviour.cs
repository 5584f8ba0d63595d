/*
 * Concrete reality-plane component with no behaviour beyond RealityPlaneBaseBehaviour.
 */
using UnityEngine;

namespace EasyAR
{
    public class RealityPlaneBehaviour : RealityPlaneBaseBehaviour
    {
    }
}
