/*
 * Drives one selectable effect cell in a grid. It shows whether the effect's asset bundle is
 * already cached, starts an async effect load when clicked, and plays a timed download ring until
 * a download-finished message names its bundle. Refresh reads configdata, so configdata has to be
 * set before Refresh is called. The field desc holds the running 10-second ring tween;
 * DownLoadFinish and StopDownloadAni cancel it, and OnDestroy cancels it and removes the message
 * listener that Awake added.
 */
using AssetBundles;
using System;
using UnityEngine;
using UnityEngine.UI;
using com.ootii.Messages;

public class EffectGridItem : MonoBehaviour
{
    public GameObject downloadGO;
    public GameObject downloadedGO;
    public Text text;
    public Image image;
    public Image imageSelected;
    public ConfigData configdata;
    /// <summary>
    /// Marks a cell that carries no effect: Refresh hides its download indicators, and a click
    /// destroys the current effect instead of loading one.
    /// </summary>
    [HideInInspector]
    public bool bNoUse = false;
    /// <summary>
    /// Handle of the 10-second ring tween; it is null whenever no such tween is running.
    /// </summary>
    LTDescr desc;

    void Awake()
    {
        MessageDispatcher.AddListener(MessageCode.ASSETBUNDLE_DOWNLOADED, ASSETBUNDLE_DOWNLOADED);
    }

    void Start()
    {

    }

    void Update()
    {
    }

    #region 自己定义的
    void OnDestroy()
    {
        if (desc != null)
        {
            LeanTween.cancel(desc.id);
        }
        MessageDispatcher.RemoveListener(MessageCode.ASSETBUNDLE_DOWNLOADED, ASSETBUNDLE_DOWNLOADED);
    }

    private void ShowDownLoad()
    {
        downloadGO.SetActive(true);
        downloadedGO.SetActive(false);
    }

    /// <summary>
    /// Both indicators are hidden here, and StopDownloadAni also schedules a second hide one second
    /// later.
    /// </summary>
    private void ShowDownLoaded()
    {
        downloadGO.SetActive(false);
        downloadedGO.SetActive(false);
        StopDownloadAni();
    }

    private void CheckDownLoad()
    {
        if (configdata != null)
        {
            bool bDownLoaded = AssetBundles.AssetBundleManager.CheckAssetBundleCached(configdata.assetbundleName);
            if (bDownLoaded)
            {
                ShowDownLoaded();
            }
            else
            {
                ShowDownLoad();
            }
        }
    }



    public void Refresh()
    {
        CheckDownLoad();

        if (configdata != null)
        {
            text.gameObject.SetActive(false);
        }

        if (bNoUse)
        {
            DisableAll();
        }

        if (configdata != null)
        {
            SetImageSprite(EffectManager.Instance.LoadSpriteFromUIBundle(configdata.uiName));
        }
    }

    /// <summary>
    /// Messages for other bundles are ignored, so every cell can listen to the same message.
    /// </summary>
    void ASSETBUNDLE_DOWNLOADED(IMessage message)
    {
        string abName = message.Data as string;
        if (configdata != null)
        {
            if (configdata.assetbundleName.Equals(abName))
            {
                DownLoadFinish();
            }
        }
    }

    public void BtnClick()
    {
        // Offline clicks go ahead only for bundles that are already cached, because an uncached
        // bundle cannot be fetched without a network.
        if (!Utility.NetworkIsAviable())
        {
            //检查网络是否可用
            if (!AssetBundleManager.CheckAssetBundleCached(configdata.assetbundleName))
            {
                return;
            }
        }

        if (bNoUse)
        {
            EffectManager.Instance.DestroyCurrentEffect();
        }
        else
        {
            EffectManager.Instance.LoadFormAssetBundleAsyn(configdata.assetbundleName, configdata.prefabName, GameObject.Find("PlaneForClick"));
            // This is checked after the load starts, and the ring is shown only while the bundle
            // still has to be downloaded.
            if (!AssetBundleManager.CheckAssetBundleCached(configdata.assetbundleName))
            {
                ShowDownloadAni();
            }
        }

        // A clear-selection message is broadcast before this cell marks itself as selected.
        MessageDispatcher.SendMessage(MessageCode.UIMAIN_CLEAR_SELECTED, 0F);
        ShowSelected(true);
    }

    public void ShowDownloadAni()
    {
        downloadedGO.gameObject.SetActive(true);
        downloadGO.gameObject.SetActive(true);
        downloadGO.GetComponent<Image>().fillAmount = 1f;
        // The ring drains from 1 to 0.05 over 10 seconds as a timed display, not real progress. If
        // no finish message arrives, both indicators hide one second after it ends.
        desc = LeanTween.value(1.0F, 0.05F, 10F).setOnUpdate((float t, object o) =>
        {
            downloadGO.GetComponent<Image>().fillAmount = t;
        }).setOnComplete(() =>
        {
            desc = null;
            LeanTween.delayedCall(1F, () =>
            {
                if (downloadedGO != null)
                {
                    downloadedGO.SetActive(false);
                    downloadGO.SetActive(false);
                }
            });
        });
    }

    public void StopDownloadAni()
    {
        downloadGO.gameObject.SetActive(false);
        downloadGO.GetComponent<Image>().fillAmount = 0f;
        if (desc != null)
        {
            LeanTween.cancel(desc.id);
            desc = null;
        }
        LeanTween.delayedCall(1F, () =>
        {
            downloadedGO.SetActive(false);
            downloadGO.SetActive(false);
        });
    }

    /// <summary>
    /// Acts only while the 10-second tween is still running. It drains the ring from its current
    /// fill to 0 in half a second (for example from 0.6 to 0) and hides both indicators one second
    /// later.
    /// </summary>
    public void DownLoadFinish()
    {
        if (desc != null)
        {
            float curF = downloadGO.GetComponent<Image>().fillAmount;

            LeanTween.cancel(desc.id);
            desc = null;
            // This drain tween is not stored in desc, so its callbacks check the objects for null
            // in case the cell has been destroyed in the meantime.
            LeanTween.value(curF, 0F, 0.5F).setOnUpdate((float t, object o) =>
            {
                if (downloadGO != null)
                {
                    downloadGO.GetComponent<Image>().fillAmount = t;
                }
            }).setOnComplete(() =>
            {
                desc = null;
                LeanTween.delayedCall(1F, () =>
                {
                    if (downloadedGO != null)
                    {
                        downloadedGO.SetActive(false);
                        downloadGO.SetActive(false);
                    }
                });
            });
        }
    }

    public void DisableAll()
    {
        downloadedGO.SetActive(false);
        downloadGO.SetActive(false);
    }

    public void ShowSelected(bool b)
    {
        if (b)
        {
            imageSelected.gameObject.SetActive(true);
        }
        else
        {
            imageSelected.gameObject.SetActive(false);
        }
    }

    public void SetImageSprite(Sprite sprite)
    {
        image.overrideSprite = sprite;
    }
    #endregion
}
