using System;
using System.Collections;
using AssetBundles;
using com.ootii.Messages;
using UnityEngine;

/// <summary>
/// Loads assets from asset bundles in coroutines (run on the GameMain object) and hands them to a
/// callback. Every bundle that is in sends ASSETBUNDLE_DOWNLOADED with its name.
/// </summary>
public class LoadAssets : MonoBehaviour
{
    public delegate void LoadAssetFinish(object obj, object[] _params);

    /// <summary>
    /// Calls back with the prefab GameObject asset (the callback instantiates it), or null when the
    /// bundle or the asset could not be loaded.
    /// </summary>
    public IEnumerator InstantiateGameObjectAsync(string assetBundleName, string assetName, LoadAssetFinish callback, object[] _params)
    {
        AssetBundleLoadAssetOperation request = AssetBundleManager.LoadAssetAsync(assetBundleName, assetName, typeof(GameObject));
        if (request != null)
        {
            yield return request;
        }
        GameObject prefab = null;
        if (request != null && BundleLoaded(assetBundleName))
        {
            prefab = request.GetAsset<GameObject>();
        }
        if (callback != null)
        {
            callback(prefab, _params);
        }
    }

    /// <summary>
    /// Calls back with the load operation itself (an AssetBundleLoadAssetOperationFull) once the
    /// bundle is in, or null when the bundle could not be loaded.
    /// </summary>
    public IEnumerator LoadAssetBundleAsync(string assetBundleName, string assetName, Type type, LoadAssetFinish callback, object[] _params)
    {
        AssetBundleLoadAssetOperation request = AssetBundleManager.LoadAssetAsync(assetBundleName, assetName, type);
        if (request != null)
        {
            yield return request;
        }
        object result = null;
        if (request != null && BundleLoaded(assetBundleName))
        {
            result = request;
        }
        if (callback != null)
        {
            callback(result, _params);
        }
    }

    /// <summary>
    /// True when the bundle is loaded; then the bundle name is announced.
    /// </summary>
    bool BundleLoaded(string assetBundleName)
    {
        string error;
        LoadedAssetBundle bundle = AssetBundleManager.GetLoadedAssetBundle(assetBundleName, out error);
        if (bundle == null)
        {
            Debug.Log("LoadAssets " + assetBundleName + " error:" + error);
            return false;
        }
        MessageDispatcher.SendMessageData(MessageCode.ASSETBUNDLE_DOWNLOADED, assetBundleName, 0);
        return true;
    }
}
