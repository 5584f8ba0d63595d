/*
 * Concrete recorder component with no behaviour beyond RecorderBaseBehaviour.
 */
using UnityEngine;

namespace EasyAR
{
    public class RecorderBehaviour : RecorderBaseBehaviour
    {
    }
}
