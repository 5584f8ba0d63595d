/*
 * Concrete object-tracker component with no behaviour beyond ObjectTrackerBaseBehaviour.
 */
using UnityEngine;

namespace EasyAR
{
    public class ObjectTrackerBehaviour : ObjectTrackerBaseBehaviour
    {
    }
}
