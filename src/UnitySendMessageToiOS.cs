/*
 * Offers static entry points that take a picture path or a video path.
 */
using UnityEngine;

public class UnitySendMessageToiOS : MonoBehaviour
{

    public static void SentPicturePathToiOS(string path)
    {

    }

    public static void SentVideoPathToiOS(string path)
    {

    }

}
