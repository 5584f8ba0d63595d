/*
 * Wraps loading from Resources and from asset bundles. The synchronous path returns an
 * instantiated, optionally parented copy. The bundle path starts a coroutine and reports through a
 * callback.
 */
using UnityEngine;

public class ResourceManager
{

    public ResourceManager()
    {
    }


    public static GameObject LoadPrefab(string path)
    {
        return Resources.Load(path) as GameObject;
    }

    public static GameObject Load(string path, GameObject parent = null)
    {
        GameObject ret = null;

        // A missing asset, or one that is not a GameObject, returns null without instantiating.
        GameObject prefab = Resources.Load(path) as GameObject;
        if (prefab != null)
        {
            ret = GameObject.Instantiate(prefab);
            Utils.RemoveNameClone(ret);
            if (parent != null)
            {
                // worldPositionStays is false and localPosition is then zeroed, so the copy sits
                // at the parent's origin.
                ret.transform.SetParent(parent.transform, false);
                ret.transform.localPosition = Vector3.zero;
            }
        }

        return ret;
    }

    public static void LoadFromAssetBundle(string assetBundleName, string assetName, LoadAssets.LoadAssetFinish callback, object[] _params)
    {
        // GameMain.FinishLoaded must have run first, because the coroutine runs on its LoadAssets
        // component.
        GameMain.Instance.loadAssetComponent.StartCoroutine(GameMain.Instance.loadAssetComponent.InstantiateGameObjectAsync(assetBundleName, assetName, callback, _params));
    }
}
