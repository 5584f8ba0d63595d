/*
 * Message names for the ootii MessageDispatcher. Each value equals its field name, so senders and
 * listeners match by the same string.
 */
using UnityEngine;
using UnityEngine.UI;
using com.ootii.Messages;

public class MessageCode
{
    public static readonly string ASSETBUNDLE_DOWNLOAD_PROGRESS = "ASSETBUNDLE_DOWNLOAD_PROGRESS";
    public static readonly string ASSETBUNDLE_DOWNLOADED = "ASSETBUNDLE_DOWNLOADED";
    public static readonly string UIMAIN_CLEAR_SELECTED = "UIMAIN_CLEAR_SELECTED";
    public static readonly string DEL_FILE_ITEM = "DEL_FILE_ITEM";
    public static readonly string DEL_FILE_ITEM_FROM_UISHARE = "DEL_FILE_ITEM_FROM_UISHARE";
    public static readonly string NEW_MOVIE_FINISHED = "NEW_MOVIE_FINISHED";
    /// <summary>
    /// EffectManager sends this together with PLANE_RESET after it parents a loaded effect.
    /// </summary>
    public static readonly string RESET_PLANE_CLICK = "RESET_PLANE_CLICK";
    public static readonly string START_RECORD = "START_RECORD";
    /// <summary>
    /// Sent with the downloaded filename as its data. DownLoadManager uses it to drop its tracking
    /// entry and destroy the download object.
    /// </summary>
    public static readonly string DOWNLOAD_FILE_SUCC = "DOWNLOAD_FILE_SUCC";
    public static readonly string LOADING_FINISH = "LOADING_FINISH";
    public static readonly string SLIDERCONTROL_INDEX = "SLIDERCONTROL_INDEX";
    public static readonly string SLIDERCONTROL_BEGIN_DRAG = "SLIDERCONTROL_BEGIN_DRAG";
    public static readonly string SELECTED_GRIDITEM2 = "SELECTED_GRIDITEM2";
    public static readonly string SELECTED_GRIDSERIAS_DATABASE = "SELECTED_GRIDSERIAS_DATABASE";
    public static readonly string SET_VOLUME = "SET_VOLUME";
    /// <summary>
    /// EffectManager sends this when the UI bundle finishes loading.
    /// </summary>
    public static readonly string INIT_SUCCESS = "INIT_SUCCESS";
    public static readonly string PLANE_RESET = "PLANE_RESET";
    public static readonly string VIDEO_PLAY_DURATION = "VIDEO_PLAY_DURATION";
    public static readonly string VIDEO_PAUSE = "VIDEO_PAUSE";
    public static readonly string VIDEO_RESUME = "VIDEO_RESUME";
    public static readonly string SELECT_GRIDSERIAS = "SELECT_GRIDSERIAS";
    public static readonly string PAY_FINISH = "PAY_FINISH";
    public static readonly string TAB_TITLE_SELECTED = "TAB_TITLE_SELECTED";
    public static readonly string PAY_FINISH_VIP = "PAY_FINISH_VIP";
    public static readonly string SCROLL_BOTTOM = "SCROLL_BOTTOM";
}
