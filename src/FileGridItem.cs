/*
 * Shows one saved file in a gallery cell. The file is either a video (video prefix, .mp4) or a
 * screenshot (photo prefix, .png). CheckFile maps filepath to the matching .jpg thumbnail, sets
 * bScreenShot and shows or hides the play icon. Start then calls LoadFileFromLocal, which reads
 * the thumbnail bytes into a texture and rescales the RawImage to the image's aspect. Clicks open
 * the share UI that fits the file type, and the delete button asks for confirmation, deletes the
 * file, then broadcasts DEL_FILE_ITEM with this cell. filepath must be set before Start.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using com.ootii.Messages;
using System.IO;

public class FileGridItem : MonoBehaviour
{
	public RawImage rawImage;
	public string filepath;
	private string miniMapFilepath;
	public GameObject btnDelGO;
	public GameObject btnDelBGGO;
	/// <summary>
	/// Set only by CheckFile; it stays false for names that match neither pattern, so those are
	/// treated as videos on click and delete.
	/// </summary>
	private bool bScreenShot;
	public Image imageVideoPlay;
	void Awake(){
		ShowDelBtn(false);
	}
	void Start(){
		CheckFile ();
		LoadFileFromLocal ();
	}


	void Update(){}

	public void BtnClick()
	{
		// While the delete button is showing, taps on the cell do not open the share view.
		if (btnDelGO.activeSelf) {
			return;
		}
		if (bScreenShot) {
			UIShareImage.Open(filepath, "UIOpenFolder");
		} else {
			UIShare.Open(filepath, "UIOpenFolder");
		}
	}


	public void ShowDelBtn(bool bshow){
		btnDelBGGO.SetActive (bshow);
		btnDelGO.SetActive (bshow);
	}

	private void VideoError (MediaPlayerCtrl.MEDIAPLAYER_ERROR errorCode, MediaPlayerCtrl.MEDIAPLAYER_ERROR errorCodeExtra){
		UIMessageTimer.OpenUI ("errorCode:"+errorCode+" errorCodeExtra:"+errorCodeExtra, 5.0f);
	}

	public void BtnClickDelete(){
		UIMessage.OpenUI ("确认删除文件?", (string text)=>{
			// The callback gets the label of the pressed button; only the confirm label, the same
			// text passed as an argument below, deletes the file.
			if(text.Equals("确定")){
				if(bScreenShot){
					File.Delete(filepath);
				}else{
					Utils.DeleteVideoFileFromLocal(filepath);
				}

				MessageDispatcher.SendMessageData(MessageCode.DEL_FILE_ITEM, this, 0);
			}
		}, "删除", "确定", "取消", TextAnchor.MiddleCenter);
	}
	void LoadFileFromLocal(){
		double t = Time.time;
		string jpgfilepath = CheckFile ();
		Debug.Log ("jpgpath:"+jpgfilepath);
		// Reads the whole thumbnail into memory; the .jpg must exist next to the source file, or
		// the FileStream constructor throws.
		FileStream fs = new FileStream (jpgfilepath, FileMode.Open, FileAccess.Read);
		fs.Seek (0, SeekOrigin.Begin);
		byte[] bytes = new byte[fs.Length];
		Debug.Log ("filesize:" + fs.Length);
		fs.Read (bytes, 0,(int)fs.Length);
		fs.Close ();
		fs.Dispose ();
		fs = null;
		// LoadImage resizes this 1x1 placeholder to the decoded image's size, so texture.width and
		// texture.height are the real dimensions.
		Texture2D texture = new Texture2D (1, 1);
		texture.LoadImage (bytes);
		rawImage.texture = texture;
		ScaleToFitX_TO_Y(rawImage.transform, texture.width, texture.height);
		Resources.UnloadUnusedAssets ();
		t = Time.time - t;
		Debug.Log ("IO加载"+System.IO.Path.GetFileName(filepath)+"用时:"+t);
	}

	void LoadByWWW(){
		StartCoroutine (Load());
	}
	IEnumerator Load()
	{
		string jpgfilepath = CheckFile ();
		// The file prefix is added only when the path does not already start with it.
		WWW www = new WWW(jpgfilepath.StartsWith(ConstSettings.PREFIX_FILE)?jpgfilepath:ConstSettings.PREFIX_FILE + jpgfilepath );
		yield return www;
		do
		{
			Texture2D image = www.texture;
			if (image != null)
			{
				rawImage.texture = image;
				ScaleToFitX_TO_Y(rawImage.transform, image.width, image.height);
				Resources.UnloadUnusedAssets ();
			}
		} while (false);

		www.Dispose ();
		www = null;
	}

	/// <summary>
	/// 根据图片宽高比缩放图片的Trans
	/// </summary>
	private void ScaleToFitY_TO_X (Transform trans, float width, float height) {
		//对image进行缩放，让图片外框大小不变，保持图片宽高比进行缩放
		float scaleX = width / height;
		// Keeps y and sets x to y divided by the aspect; for 1920x1080 with y = 1, x becomes
		// 0.5625.
		float y = trans.localScale.y;
		trans.localScale = new Vector3(y / scaleX, y, y);
	}

	private void ScaleToFitX_TO_Y (Transform trans, float width, float height) {
		//对image进行缩放，让图片外框大小不变，保持图片宽高比进行缩放
		float scaleX = width / height;
		float x = trans.localScale.x;
		// Keeps x and divides it by width/height for y; for 1920x1080 with x = 1, scaleX is 1.778
		// and y becomes 0.5625.
		trans.localScale = new Vector3(x, x / scaleX, x);
	}

	private string CheckFile(){
		string jpgpath = string.Copy (filepath);
		string filename = System.IO.Path.GetFileName (filepath);
		if (filename.StartsWith (ConstSettings.PREFIX_VIDEO_FILE) && filename.EndsWith (ConstSettings.EXT_MP4)) {
			jpgpath = jpgpath.Replace (ConstSettings.EXT_MP4, ConstSettings.EXT_JPG);
			bScreenShot = false;
			imageVideoPlay.gameObject.SetActive (true);
		}else if(filename.StartsWith(ConstSettings.PREFIX_PHOTO_TX)  && filename.EndsWith (ConstSettings.EXT_PNG)){
			jpgpath = jpgpath.Replace (ConstSettings.EXT_PNG, ConstSettings.EXT_JPG);
			bScreenShot = true;
			imageVideoPlay.gameObject.SetActive (false);
		}else{
			// For an unrecognized name an error message is shown and the path comes back
			// unchanged, so the caller then tries to load the original file as the image.
			UIMessageTimer.OpenUI ("Error:" + filepath, 5.0f);
		}
		return jpgpath;
	}

}
