using UnityEngine;
using UnityEngine.UI;
using com.ootii.Messages;
using AssetBundles;
/// <summary>
/// 特效格子显示
/// </summary>
public class GridSerias : MonoBehaviour {
	[HideInInspector]
	public DataSerias dataSerias;

	public Image imageBG;
	public Text textTitle;
	public Text textDesc;
	public MediaPlayerCtrl mediaPlayCtrl;
	public GifPlayer gifPlayer;

	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start () {
		RefreshUI ();
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	/// <summary>
	/// Refreshs the user interface.
	/// </summary>
	private void RefreshUI(){
		// dataSerias must be assigned before Start, because it is used here without a null check.
		AsyncImageDownload.LoadImageAsyn (gameObject, ConstSettings.GetFullUrlResources(dataSerias.imageCoverUrl), imageBG, imageBG.sprite);
		textTitle.text = dataSerias.title;
		textDesc.text = dataSerias.desc;
		PlayGif ();
	}



	/// <summary>
	/// Clicks the grid.
	/// </summary>
	public void ClickGrid(){
		MessageDispatcher.SendMessageData (MessageCode.SELECT_GRIDSERIAS, dataSerias, 0);
	}

	/// <summary>
	/// Plaies the gif.
	/// </summary>
	public void PlayGif(){
		if (gifPlayer != null) {
			// The series' videoCoverUrl is played through the gif player.
			gifPlayer.filename = ConstSettings.GetFullUrlResources (dataSerias.videoCoverUrl);
			gifPlayer.Play ();
		}
	}
}
