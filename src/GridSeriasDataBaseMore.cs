using UnityEngine;
using UnityEngine.UI;
using com.ootii.Messages;
using AssetBundles;

public class GridSeriasDataBaseMore : MonoBehaviour {
	static System.Action qr;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// Clicks the more.
	/// </summary>
	public void ClickMore(){
		// Opens the full series list and passes in how to open a chosen series.
		UIAllSerias.Open(UIShowListSerias.Open);
	}
}
