/*
 * Shows one loading overlay with a spinning image. Open only creates it when none exists, and a
 * LOADING_FINISH message destroys it and clears the static reference so a later Open can build a
 * fresh one.
 */
using DG.Tweening;
using com.ootii.Messages;
using UnityEngine;
using UnityEngine.UI;


public class UILoading : MonoBehaviour {
    public GameObject imageLoading;
    public Text textCom;

    private LTDescr descr;

    /// <summary>
    /// Shared across all instances, so this is the guard that keeps a second overlay from being
    /// loaded while one is still up.
    /// </summary>
    private static GameObject loadingGO = null;

    public static void Open(string msg = "") {
        if(loadingGO != null)
            return;
        loadingGO = ResourceManager.Load("UILoading");
        UILoading loading = loadingGO.GetComponent<UILoading>();
        if(loading != null) {
            loading.textCom.text = msg;
        }
    }

    private void Awake() {
        MessageDispatcher.AddListener(MessageCode.LOADING_FINISH, LOADING_FINISH);
    }

    private void OnDestroy() {
        MessageDispatcher.RemoveListener(MessageCode.LOADING_FINISH, LOADING_FINISH);
        if(descr != null) {
            LeanTween.cancel(descr.id);
            descr = null;
        }
    }

    // Use this for initialization
    private void Start() {
        // The loop count of -1 keeps the two-turn spin repeating every 3 seconds until OnDestroy
        // cancels it by id.
        descr = LeanTween.rotateZ(imageLoading, -720, 3.0f).setLoopCount(-1);
    }

    // Update is called once per frame
    private void Update() {

    }

    private void LOADING_FINISH(IMessage message) {
        DestroyImmediate(gameObject);
        loadingGO = null;
    }
}
