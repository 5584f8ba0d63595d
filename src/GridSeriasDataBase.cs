/*
 * Drives one grid cell for a downloadable DataBase effect, with a circular icon, a download
 * overlay, a selection frame and a lock badge. Refresh runs from Start and checks whether the
 * entry's video file exists in the video cache. It loads the icon through one
 * AsyncCircleImageDownload component and updates the lock for paid entries, which PAY_FINISH also
 * refreshes. A click loads the prefab through EffectManager and starts a fill tween when the file
 * is missing. ASSETBUNDLE_DOWNLOADED or DOWNLOAD_FILE_SUCC then ends the tween, and desc is the
 * tween handle shared by all of these paths.
 */
using UnityEngine;
using UnityEngine.UI;
using com.ootii.Messages;
using AssetBundles;
using DG.Tweening;
using System;
/// <summary>
/// 下载服务器上的特效
/// </summary>
public class GridSeriasDataBase : MonoBehaviour {
	[HideInInspector]
	public DataBase dataBase;

	/// <summary>
	/// The icon target; Refresh hands it to the async loader and resets its tint to white.
	/// </summary>
	public CircleImage image;
	public Image undownloadimage;
	public Image downloadedimage;
	public Image selectedimage;

	public Image imageLock;
	public Sprite spriteLock;
	public Sprite spriteUnlock;

	/// <summary>
	/// Created on the first Refresh and reused after that; later calls go through SetAsyncImage
	/// instead of adding another component.
	/// </summary>
	private AsyncCircleImageDownload asyncImage;
	/// <summary>
	/// Running fill tween, or null; DownLoadFinish does nothing while it is null.
	/// </summary>
	LTDescr desc;
	void Awake(){
		MessageDispatcher.AddListener (MessageCode.ASSETBUNDLE_DOWNLOADED, ASSETBUNDLE_DOWNLOADED);
		MessageDispatcher.AddListener(MessageCode.UIMAIN_CLEAR_SELECTED, UIMAIN_CLEAR_SELECTED);
		MessageDispatcher.AddListener(MessageCode.DOWNLOAD_FILE_SUCC, DOWNLOAD_FILE_SUCC);
		MessageDispatcher.AddListener (MessageCode.PAY_FINISH, PAY_FINISH);
		selectedimage.gameObject.SetActive (false);
	}


	private void PAY_FINISH(IMessage rMessage)
	{
		// After a payment, only the lock badge is rechecked against the user's VIP state.
		CheckShowLockView ();
	}


	void Start () {
		Refresh ();
	}

	void Update () {
	}


	void OnDestroy()
	{
		if (desc != null) {
			LeanTween.cancel(desc.id);
			desc = null;
		}
		MessageDispatcher.RemoveListener(MessageCode.ASSETBUNDLE_DOWNLOADED, ASSETBUNDLE_DOWNLOADED);
		MessageDispatcher.RemoveListener(MessageCode.UIMAIN_CLEAR_SELECTED, UIMAIN_CLEAR_SELECTED);
		MessageDispatcher.RemoveListener(MessageCode.DOWNLOAD_FILE_SUCC, DOWNLOAD_FILE_SUCC);
		MessageDispatcher.RemoveListener (MessageCode.PAY_FINISH, PAY_FINISH);
	}

	private void ShowDownLoad(){
		undownloadimage.gameObject.SetActive (true);
		downloadedimage.gameObject.SetActive (false);
	}


	private void ShowDownLoaded(){
		undownloadimage.gameObject.SetActive (false);
		downloadedimage.gameObject.SetActive (false);
		StopDownloadAni ();
	}

	private void CheckDownLoad(){
		if (dataBase != null) {
			// The path is the cache directory and videourl joined with no separator, so videourl
			// must be a bare file name for the check to match.
			bool result = System.IO.File.Exists(ConstSettings.GetVideoCachPath() + dataBase.videourl);
			if (result) {
				ShowDownLoaded ();
			} else {
				ShowDownLoad ();
			}
		}
	}

	public void Refresh(){
		CheckDownLoad ();
		string url = GameMain.urlResources + dataBase.iconurl;
		if (asyncImage == null) {
			// On the first call only url and image are set on the new component, and SetAsyncImage
			// is not called.
			asyncImage = gameObject.AddComponent<AsyncCircleImageDownload> ();
			asyncImage.url = url;
			asyncImage.image = image;
		} else {
			asyncImage.url = url;
			asyncImage.image = image;
			asyncImage.SetAsyncImage (url,image);
		}

		image.color = Color.white;
		CheckShowLockView ();
	}

	private void ASSETBUNDLE_DOWNLOADED(IMessage message)
	{
		string loadname = message.Data as string;
		if (dataBase != null) {
			// Names containing "video" are ignored; finished video files are handled through
			// DOWNLOAD_FILE_SUCC instead.
			if (dataBase.assetbundleName.Equals (loadname) && !loadname.Contains ("video")) {
					DownLoadFinish ();
			}
		}
	}

	private void UIMAIN_CLEAR_SELECTED(IMessage message){
		ShowSelected (false);
	}

	private void DOWNLOAD_FILE_SUCC(IMessage message){
		string filename = message.Data as string;
		// Needs exact equality with videourl, so case and extension must match.
		if (dataBase.videourl.Equals (filename)) {
			DownLoadFinish ();
		}
	}

	private void CheckShowLockView(){
		// The lock shows only for paid entries when the user is not VIP.
		if (dataBase.bpay) {
			if (UserInfo.IsVip ()) {
				imageLock.sprite = spriteUnlock;
				imageLock.gameObject.SetActive (false);
			} else {
				imageLock.sprite = spriteLock;
				imageLock.gameObject.SetActive (true);
			}
		} else {
			imageLock.gameObject.SetActive (false);
		}
	}

	/// <summary>
	/// Raises the button click event.
	/// </summary>
	public void BtnClick(){
		if (selectedimage.gameObject.activeSelf)
			return;
		if (!Utility.NetworkIsAviable ()) {
			// Offline, the click proceeds only when the video file is already cached.
			if (!System.IO.File.Exists(ConstSettings.GetVideoCachPath() + dataBase.videourl)) {
				return;
			}
		}
		// The entry itself goes to the loader, along with the click plane found by name.
		EffectManager.Instance.LoadFormAssetBundleAsyn (dataBase.assetbundleName, dataBase.prefabName,GameObject.Find("PlaneForClick"),dataBase);
		// The progress tween depends on the cached video file, not on the asset bundle cache.
		if (!System.IO.File.Exists(ConstSettings.GetVideoCachPath() + dataBase.videourl)) {
			ShowDownloadAni ();
		}
		// The clear message is sent first so the other listening cells drop their frame before
		// this one selects itself.
		MessageDispatcher.SendMessage (MessageCode.UIMAIN_CLEAR_SELECTED, 0);
		ShowSelected(true);
		MessageDispatcher.SendMessageData (MessageCode.SELECTED_GRIDSERIAS_DATABASE, this, 0);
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
		// Fill falls from 1 to 0.05 over 10 s, so a download that never reports leaves a thin
		// sliver before the overlays hide.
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
		undownloadimage.gameObject.SetActive (false);
		undownloadimage.GetComponent<Image> ().fillAmount = 0.0f;
		if (desc != null) {
			LeanTween.cancel(desc.id);
			desc = null;
		}
		//下载成功后文字先停留1秒再隐藏
		LeanTween.delayedCall(1.0f,()=>{
			if (downloadedimage != null) {
				downloadedimage.gameObject.SetActive (false);
			}
			if (undownloadimage != null) {
				undownloadimage.gameObject.SetActive (false);
			}
		});
	}

	/// <summary>
	/// 下载完成 
	/// </summary>
	public void DownLoadFinish(){
		// Drains from the current fill to 0 over 0.5 s; for example, 0.4 reaches 0 in half a
		// second, then the overlays hide after the 1 s pause.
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
					//下载成功后文字先停留1秒再隐藏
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
