/*
 * Fills one list cell from a DataBase entry: icon, title, description and background colors. Start
 * derives the gif file name from gifurl, then RefreshUI loads the icon and asks DownLoadManager to
 * fetch the gif into the cache path. When DOWNLOAD_FILE_SUCC arrives from a DownLoadMono with that
 * same name, the gif plays from the persistent data path. A click broadcasts SELECT_GRIDSERIAS
 * with the entry, or opens the VIP purchase after SetGridMore. PlayVideo loads dataBase.videourl,
 * and the player's OnReady event starts playback.
 */
using UnityEngine;
using UnityEngine.UI;
using com.ootii.Messages;
using AssetBundles;

/// <summary>
/// 服务器特效
/// </summary>
public class GridDataBaseForUIAllSerias : MonoBehaviour {
	[HideInInspector]
	public DataBase dataBase;

	public Image imageBG;
	public Text textTitle;
	public Text textDesc;
	public MediaPlayerCtrl mediaPlayCtrl;
	public GifPlayer gifPlayer;
	public Image imageAllBG;
	public Image imageTitleBG;
	public Sprite whiteBG;
	public Sprite jianbianBG;
	//是否显示VIP支付界面更多VIP特效
	[HideInInspector]private bool isGridMore = false;
	public GameObject imageVipGO;

	void Awake(){
		imageVipGO.SetActive (false);
		MessageDispatcher.AddListener (MessageCode.PAY_FINISH_VIP, PAY_FINISH_VIP);
		MessageDispatcher.AddListener (MessageCode.DOWNLOAD_FILE_SUCC, DOWNLOAD_FILE_SUCC);
		if (mediaPlayCtrl != null) {
			mediaPlayCtrl.OnReady += OnReady;
		}
	}

	void OnDestroy()
	{
		MessageDispatcher.RemoveListener (MessageCode.PAY_FINISH_VIP, PAY_FINISH_VIP);
		MessageDispatcher.RemoveListener (MessageCode.DOWNLOAD_FILE_SUCC, DOWNLOAD_FILE_SUCC);

		// The player is unsubscribed, stopped and unloaded so it does not keep playing after the
		// cell is gone.
		if (mediaPlayCtrl != null) {
			mediaPlayCtrl.OnReady -= OnReady;
			mediaPlayCtrl.Stop ();
			mediaPlayCtrl.UnLoad ();
		}

	}


	private void PAY_FINISH_VIP(IMessage message)
	{
	}


	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start () {
		// giffilename must be set before RefreshUI, because StartDownload uses it for both the
		// download key and the target file.
		giffilename = System.IO.Path.GetFileName (dataBase.gifurl);
		RefreshUI ();
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// Refreshs the user interface.
	/// </summary>
	private void RefreshUI(){
		if (dataBase != null) {
			AsyncImageDownload.LoadImageAsyn(gameObject, ConstSettings.GetFullUrlResources(dataBase.iconurl), imageBG, imageBG.sprite);
			textTitle.text = dataBase.title;
			textDesc.text = dataBase.desc;
			SetColor ();
			StartDownload ();
		}
	}



	/// <summary>
	/// Clicks the grid.
	/// </summary>
	public void ClickGrid(){
		if (isGridMore) {
			UserInfo.ShowPurchaseVIP ();
		} else {
			MessageDispatcher.SendMessageData (MessageCode.SELECT_GRIDSERIAS, dataBase, 0);
		}
	}

	/// <summary>
	/// Plaies the gif.
	/// </summary>
	public void PlayGif(){
		if (gifPlayer != null) {
			gifPlayer.filename = ConstSettings.GetFullUrlResources (dataBase.gifurl);
			gifPlayer.Play ();
		}
	}


	string giffilename;
	private void PlayGifInPersistpath(){
		if (gifPlayer != null) {
			gifPlayer.filename = giffilename;
			gifPlayer.AnimatedGifPlayer.Path = OldMoatGames.GifPath.PersistentDataPath;
			gifPlayer.Play ();
		}
	}


	/// <summary>
	/// Plaies the video.
	/// </summary>
	public void PlayVideo(){
		mediaPlayCtrl.Load (dataBase.videourl);
	}

	private void OnReady(){
		mediaPlayCtrl.Play();
	}
		

	private void SetColor(){
		if (dataBase != null) {
			// Paid entries seen by non-VIP users get flat colors from hex strings, each applied
			// only when its string is not empty. All other entries get the gradient title sprite
			// with a white tint.
			if (dataBase.bpay && !UserInfo.IsVip ()) {
				if (!string.IsNullOrEmpty (dataBase.bgcolor)) {
					imageAllBG.sprite = whiteBG;
					imageAllBG.color = Utils.HexStringToColor (dataBase.bgcolor);
				}
				if (!string.IsNullOrEmpty (dataBase.bgtitlecolor)) {
					imageTitleBG.sprite = whiteBG;
					imageTitleBG.color = Utils.HexStringToColor (dataBase.bgtitlecolor);
				}
			} else {
				imageTitleBG.sprite = jianbianBG;
				imageTitleBG.color = Color.white;
			}
		}
	}

	/// <summary>
	/// The VIP mask shows only for paid entries when the user is not VIP.
	/// </summary>
	private void CheckShowVipMask(){
		if (UserInfo.IsVip ()) {
			imageVipGO.SetActive (false);
		} else {
			if (dataBase.bpay) {
				imageVipGO.SetActive (true);
			} else {
				imageVipGO.SetActive (false);
			}
		}
	}


	public void SetGridMore(){
		isGridMore = true;
		imageVipGO.SetActive (true);
	}

	private void DOWNLOAD_FILE_SUCC(IMessage message){
		string filename = message.Data as string;
		DownLoadMono download = message.Sender as DownLoadMono;
		// Only messages sent by a DownLoadMono count; the file name must equal the name taken from
		// gifurl.
		if (giffilename.Equals (filename) && download != null) {
			PlayGifInPersistpath ();
		}
	}

	private void StartDownload(){
		string url = ConstSettings.GetFullUrlResources(dataBase.gifurl);
		// The target path is the cache path with the file name appended, and the same name is the
		// key that DOWNLOAD_FILE_SUCC later carries.
		DownLoadManager.Instance.StartDownLoad(giffilename, url, ConstSettings.GetCachePath () + giffilename);
	}
}
