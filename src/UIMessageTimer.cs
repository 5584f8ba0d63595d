/*
 * Shows a short text message that destroys itself after a delay. OpenUI loads a new prefab on
 * every call and sets both text fields and the delay, and Start then schedules the destruction
 * with LeanTween.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMessageTimer : MonoBehaviour 
{


    public Text text;
    public Text textParent;
    float delayTime;
    public static void OpenUI(string text, float time = 1)
    {
        GameObject messageGO = ResourceManager.Load("UIMessageTimer" ,null);
        if(messageGO != null)
        {
            
            UIMessageTimer message =  messageGO.GetComponentInChildren <UIMessageTimer>();
            message.textParent.text = text;
            message.text.text = text;
            // This must be set before Start runs, because Start reads it once to schedule the
            // destruction.
            message.delayTime = time;
        }
    }

	// Use this for initialization
	void Start () 
    {
        LeanTween.delayedCall(delayTime,()=>{
            Destroy(this.gameObject);
        });
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
