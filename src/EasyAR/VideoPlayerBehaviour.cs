/*
 * Concrete video player component with no behaviour beyond VideoPlayerBaseBehaviour.
 */
using UnityEngine;

namespace EasyAR
{
    public class VideoPlayerBehaviour : VideoPlayerBaseBehaviour
    {
    }
}
