using com.ootii.Messages;
using UnityEngine;

/// <summary>
/// Splash screen shown while the config and the UI bundle load; it closes itself on INIT_SUCCESS.
/// </summary>
public class UISplashVideo : MonoBehaviour
{
    static GameObject splashGO;

    /// <summary>
    /// Only one copy: a second Open while it is shown does nothing.
    /// </summary>
    public static void Open()
    {
        if (splashGO != null)
        {
            return;
        }
        splashGO = ResourceManager.Load("UISplashVideo");
    }

    void Awake()
    {
        MessageDispatcher.AddListener(MessageCode.INIT_SUCCESS, INIT_SUCCESS);
    }

    void OnDestroy()
    {
        MessageDispatcher.RemoveListener(MessageCode.INIT_SUCCESS, INIT_SUCCESS);
    }

    void INIT_SUCCESS(IMessage message)
    {
        Destroy(gameObject);
        splashGO = null;
        UIShowListSerias.Open();
    }
}
