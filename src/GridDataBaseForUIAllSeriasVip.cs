/*
 * Shows a VIP promotion cell with preset title and content texts and a gif named by filename.
 * Start fills the texts and asks DownLoadManager for urlResources + "vip/" + filename. When a
 * DownLoadMono reports that same name, RefreshUI points the gif player at the persistent data path
 * and calls Init. The player's OnReady then starts playback, and a click opens the VIP purchase.
 */
using UnityEngine;
using UnityEngine.UI;
using com.ootii.Messages;

public class GridDataBaseForUIAllSeriasVip : MonoBehaviour {
	public Text title;
	public Text content;
	public OldMoatGames.AnimatedGifPlayer gifPlayer;
	public string titlesstr = string.Empty;
	public string contentstr = string.Empty;
	public string filename = string.Empty;

	void Awake()
	{
		MessageDispatcher.AddListener(MessageCode.DOWNLOAD_FILE_SUCC, DOWNLOAD_FILE_SUCC);
	}

	private void DOWNLOAD_FILE_SUCC(IMessage message){
		string filename = message.Data as string;
		DownLoadMono download = message.Sender as DownLoadMono;
		// this.filename is the field; the local of the same name is the name from the message.
		if (this.filename.Equals (filename) && download != null) {
			RefreshUI ();
		}

	}

	// Use this for initialization
	void Start () {
		gifPlayer.OnReady += OnGifLoaded;
		title.text = titlesstr;
		content.text = contentstr;
		StartDownLoad ();
	}

	private void OnGifLoaded(){
		gifPlayer.Play ();
	}

	public void OnDestroy()
	{
		gifPlayer.OnReady -= OnGifLoaded;
		MessageDispatcher.RemoveListener(MessageCode.DOWNLOAD_FILE_SUCC, DOWNLOAD_FILE_SUCC);
	}

	/// <summary>
	/// Refreshs the user interface.
	/// </summary>
	private void RefreshUI(){
		// With an empty filename the player is never initialized, so nothing plays.
		if (!string.IsNullOrEmpty (filename)) {
			gifPlayer.FileName = filename;
			gifPlayer.Path = OldMoatGames.GifPath.PersistentDataPath;
			gifPlayer.Init ();
		}
	}

	// Update is called once per frame
	void Update () {
	
	}



	public void ClickVip(){
		UserInfo.ShowPurchaseVIP ();
	}


	public void StartDownLoad(){
		string url = GameMain.urlResources+"vip/"+filename;
		DownLoadManager.Instance.StartDownLoad(filename, url, ConstSettings.GetCachePath () + filename);
	}
}
