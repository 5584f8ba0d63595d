/*
 * Loads the HelloARRecording scene as soon as Awake sees a network connection. Otherwise the
 * splash stays until ClickEnter, which checks again and shows a two-second message while there is
 * still no network.
 */
using AssetBundles;
using UnityEngine;
using UnityEngine.SceneManagement;

public class UISplash : MonoBehaviour
{
    string scenename = "HelloARRecording";
    public static void Open()
    {
        ResourceManager.Load("UISplash",null);
    }

    void Awake()
    {
        if (CheckNetwork())
        {
            SceneManager.LoadScene(scenename);

        }

    }

    void OnDestroy()
    {

    }

    void Start()
    {

    }

    void Update()
    {

    }

    bool CheckNetwork()
    {
        return Utility.NetworkIsAviable();
    }

    public void ClickEnter()
    {
        if (!CheckNetwork())
        {
            UIMessageTimer.OpenUI("网络不太好噢,请检查网络状况.", 2f);
            return;
        }
        SceneManager.LoadScene(scenename);
    }
}
