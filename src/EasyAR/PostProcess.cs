/*
 * Passes each rendered camera frame to the screen unchanged and, when the AR builder has a
 * recorder, also hands that source frame to it for recording.
 */
namespace EasyAR
{
    using UnityEngine;

    [RequireComponent(typeof(Camera))]
    public class PostProcess : MonoBehaviour
    {
        float lastt;

        void OnRenderImage(RenderTexture src, RenderTexture dest)
        {
            Graphics.Blit(src, dest);//src保存了上一次渲染结果的图像,将src色图像copy给了dest(同理在屏幕不动的情况下每一次的src和dest都是一样的)
            if (ARBuilder.Instance.RecorderBehaviour)
            {
                ARBuilder.Instance.RecorderBehaviour.RecordFrame(src);
            }
        }
    }

}
