/*
 * Concrete object-target component with no behaviour beyond ObjectTargetBaseBehaviour.
 */
using UnityEngine;

namespace EasyAR
{
    public class ObjectTargetBehaviour : ObjectTargetBaseBehaviour
    {
    }
}
