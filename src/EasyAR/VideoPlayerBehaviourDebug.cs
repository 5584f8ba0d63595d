/*
 * On-screen debug controls for a video player. OnGUI shows the current entry of arrayList along
 * with Next and Preview buttons. The buttons step curIndex through the list and restart playback
 * with that entry as Path.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EasyAR
{
    /// <summary>
    /// 调试视频的工具
    /// 可以在android真机上控制视频
    /// </summary>
    public class VideoPlayerBehaviourDebug : VideoPlayerBaseBehaviour
    {
        private int curIndex = 0;

        public List<string> arrayList = new List<string>();

        /// <summary>
        /// The label font scales with screen width; for example, a 1080-pixel-wide screen gives
        /// size 27.
        /// </summary>
        protected void OnGUI()
        {
            //设置字体大小
            GUI.skin.label.fontSize = Screen.width / 40;

            GUILayout.Label("Now:" + (arrayList.Count > 0 ? arrayList[curIndex] : string.Empty));//显示当前播放视频的名字

            if (GUILayout.Button("Next", GUILayout.Height(100)))
            {
                ClickNext();//下一个
            }

            if (GUILayout.Button("Preview", GUILayout.Height(100)))
            {
                ClickPre();//上一个
            }
        }

        //下一个
        void ClickNext()
        {
            if (arrayList.Count == 0)
            {
                return;
            }
            curIndex++;
            // The index is clamped, not wrapped, so Next on the last entry replays it and Preview
            // on the first entry replays the first.
            if (curIndex > arrayList.Count - 1)
            {
                curIndex = arrayList.Count - 1;
            }
            PlayNow(arrayList[curIndex]);
        }
        //上一个
        void ClickPre()
        {
            if (arrayList.Count == 0)
            {
                return;
            }
            curIndex--;
            if (curIndex < 0)
            {
                curIndex = 0;
            }
            PlayNow(arrayList[curIndex]);
        }

        void PlayNow(string videoname)
        {
            Stop();
            Path = videoname;//根据名字播放
            OpenWhenStart = true;
            Open();
        }

    }
}
