/*
 * Drives one grid cell for a ConfigData effect: its icon, a download-progress overlay and a
 * selection frame. Start calls Refresh, which checks whether the config's asset bundle is cached
 * and loads the icon sprite. A click asks EffectManager to load the prefab, and if the bundle is
 * not cached it starts a 10-second fill tween on the undownload image. The dispatcher messages
 * ASSETBUNDLE_DOWNLOADED and DOWNLOAD_FILE_SUCC end that tween early, and UIMAIN_CLEAR_SELECTED
 * hides the frame. The desc field is the one tween handle shared by the show, stop, finish and
 * destroy paths.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using AssetBundles;
using com.ootii.Messages;
using UnityEngine.SceneManagement;
public class EffectGridItem2 : MonoBehaviour {
	/// <summary>
	/// Set through SetConfigData; it must be assigned before Start, because Refresh reads its
	/// uiName without checking for null.
	/// </summary>
	[HideInInspector]public ConfigData configdata;

	public Image image;
	public Image undownloadimage;
	public Image downloadedimage;
	public Image selectedimage;

	/// <summary>
	/// Handle of the running fill tween, or null when none runs; DownLoadFinish acts only while it
	/// is non-null.
	/// </summary>
	LTDescr desc;
	/// <summary>
	/// Listeners are added here and removed in OnDestroy, so a destroyed cell gets no more
	/// messages; the selection frame starts hidden.
	/// </summary>
	void Awake(){
		MessageDispatcher.AddListener (MessageCode.ASSETBUNDLE_DOWNLOADED, ASSETBUNDLE_DOWNLOADED);
		MessageDispatcher.AddListener(MessageCode.UIMAIN_CLEAR_SELECTED, UIMAIN_CLEAR_SELECTED);
		MessageDispatcher.AddListener(MessageCode.DOWNLOAD_FILE_SUCC, DOWNLOAD_FILE_SUCC);
		selectedimage.gameObject.SetActive (false);
	}


	void Start () {
		Refresh ();
	}

	void Update () {
	}


	public void SetConfigData(ConfigData _configdata){
		configdata = _configdata;
	}


	void OnDestroy()
	{
		// Cancelling stops the tween's update callback from running against this cell's images
		// after destruction.
		if (desc != null) {
			LeanTween.cancel(desc.id);
			desc = null;
		}
		MessageDispatcher.RemoveListener(MessageCode.ASSETBUNDLE_DOWNLOADED, ASSETBUNDLE_DOWNLOADED);
		MessageDispatcher.RemoveListener(MessageCode.UIMAIN_CLEAR_SELECTED, UIMAIN_CLEAR_SELECTED);
		MessageDispatcher.RemoveListener(MessageCode.DOWNLOAD_FILE_SUCC, DOWNLOAD_FILE_SUCC);
	}


	private void ShowDownLoad(){
		undownloadimage.gameObject.SetActive (true);
		downloadedimage.gameObject.SetActive (false);
	}


	/// <summary>
	/// Both overlays are hidden and any running fill tween is cancelled through StopDownloadAni.
	/// </summary>
	private void ShowDownLoaded(){
		undownloadimage.gameObject.SetActive (false);
		downloadedimage.gameObject.SetActive (false);
		StopDownloadAni ();
	}

	private void CheckDownLoad(){
		if (configdata != null) {
			bool result = AssetBundleManager.CheckAssetBundleCached (configdata.assetbundleName);
			if (result) {
				ShowDownLoaded ();
			} else {
				ShowDownLoad ();
			}
		}
	}

	/// <summary>
	/// 刷新UI数据
	/// </summary>
	public void Refresh(){
		CheckDownLoad ();
		Sprite overrideSprite = EffectManager.Instance.LoadSpriteFromUIBundle (configdata.uiName);
		image.overrideSprite = overrideSprite;
		image.color = Color.white;
	}

	private void ASSETBUNDLE_DOWNLOADED(IMessage message)
	{
		string loadname = message.Data as string;
		if (configdata != null) {
			// The name must match exactly, and any bundle name containing "video" is ignored even
			// when it matches.
			if (configdata.assetbundleName.Equals (loadname) && !loadname.Contains ("video")) {
				DownLoadFinish ();
			}
		}
	}

	private void UIMAIN_CLEAR_SELECTED(IMessage message){
		ShowSelected (false);
	}

	private void DOWNLOAD_FILE_SUCC(IMessage message){
		string uiname = configdata.uiName;
		string downloadfilename = message.Data as string;
		// Only the part before the first dot is compared, case-insensitively. For example
		// "Fire.Ab.zip" gives "Fire", so it matches a uiName of "fire".
		string[] sArray = downloadfilename.Split (new char[]{ '.' });
		string downloadname = sArray[0];
		if (uiname.ToLower().Equals(downloadname.ToLower ())) {
			DownLoadFinish ();
		}
	}

	/// <summary>
	/// Raises the button click event.
	/// </summary>
	public void BtnClick(){
		// A click on the cell that is already selected does nothing.
		if (selectedimage.gameObject.activeSelf)
			return;
		// When offline, a click goes ahead only if the bundle is already cached; otherwise it is
		// dropped silently.
		if (!Utility.NetworkIsAviable ()) {
			if (!AssetBundleManager.CheckAssetBundleCached (configdata.assetbundleName)) {
				return;
			}
		}
		EffectManager.Instance.LoadFormAssetBundleAsyn (configdata.assetbundleName, configdata.prefabName,GameObject.Find("PlaneForClick"),null);
		// The cache is checked after the load request, and the progress tween starts only when the
		// bundle still has to be downloaded.
		if (!AssetBundleManager.CheckAssetBundleCached (configdata.assetbundleName)) {
			ShowDownloadAni ();
		}
		// The clear message goes out first so every listening cell hides its frame, and then this
		// cell shows its own.
		MessageDispatcher.SendMessage (MessageCode.UIMAIN_CLEAR_SELECTED, 0);
		ShowSelected(true);
		MessageDispatcher.SendMessageData (MessageCode.SELECTED_GRIDITEM2, this, 0);
	}

	/// <summary>
	/// 显示下载动画
	/// </summary>
	public void ShowDownloadAni(){
		downloadedimage.gameObject.SetActive (true);
		undownloadimage.gameObject.SetActive (true);
		Image image = undownloadimage.GetComponent<Image> ();
		if (image != null) {
			image.fillAmount = 1.0f;
		} else {
			return;
		}
		// Fill falls from 1 to 0.05 over 10 s and never reaches empty on its own. When it ends,
		// desc is cleared and both overlays hide 1 s later.
		desc = LeanTween.value (1.0f, 0.05f, 10.0f)
			.setOnUpdate ((float t,object o) => {
				Image fillimage = undownloadimage.GetComponent<Image> ();
				if (fillimage != null) {
					fillimage.fillAmount = t;
				}
			}).setOnComplete(()=>{
				desc = null;
				LeanTween.delayedCall(1.0f,()=>{
					if (downloadedimage != null) {
						downloadedimage.gameObject.SetActive (false);
					}
					if (undownloadimage != null) {
						undownloadimage.gameObject.SetActive (false);
					}
				});
			});
	}


	/// <summary>
	/// 停止下载动画
	/// </summary>
	public void StopDownloadAni(){
		// Fill is set to 0 at once, and the delayed hide is scheduled whether or not a tween was
		// running.
		undownloadimage.gameObject.SetActive (false);
		undownloadimage.GetComponent<Image> ().fillAmount = 0.0f;
		if (desc != null) {
			LeanTween.cancel(desc.id);
			desc = null;
		}
		LeanTween.delayedCall(1.0f,()=>{
			downloadedimage.gameObject.SetActive (false);
			undownloadimage.gameObject.SetActive (false);
		});
	}

	/// <summary>
	/// 下载完成 
	/// </summary>
	public void DownLoadFinish(){
		// When a tween is running, it is replaced by a 0.5 s tween from the current fill to 0. For
		// example, a fill of 0.6 drains to 0, then the overlays hide 1 s later.
		if (desc != null) {
			float currentt = undownloadimage.fillAmount;
			LeanTween.cancel(desc.id);
			desc = null;
			LeanTween.value (currentt, 0.0f, 0.5f)
				.setOnUpdate ((float t,object o) => {
					if (undownloadimage != null) {
						undownloadimage.fillAmount = t;
					}
				}).setOnComplete(()=>{
					desc = null;
					LeanTween.delayedCall(1.0f,()=>{
						if (downloadedimage != null) {
							downloadedimage.gameObject.SetActive (false);
						}
						if (undownloadimage != null) {
							undownloadimage.gameObject.SetActive (false);
						}
					});
				});
		}
	}

	public void DisableAll(){
		downloadedimage.gameObject.SetActive (false);
		undownloadimage.gameObject.SetActive (false);
	}

	public void ShowSelected(bool b){
		if (b) {
			selectedimage.gameObject.SetActive (true);
		} else {
			selectedimage.gameObject.SetActive (false);
		}
	}
}
