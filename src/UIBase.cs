using UnityEngine;

public class UIBase : MonoBehaviour {

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}

    /// <summary>
    /// Override point for screen-specific close behaviour; the base does nothing.
    /// </summary>
    public virtual void closeui()
    {
        
    }
}
