/*
 * Keeps per-device user state and talks to the payment server. Purchases and VIP status live only
 * in PlayerPrefs: a product counts as bought when its key holds any non-empty string, and VIP
 * counts when the "VIP" int is 1. Pay and PurchaseVIP request an order, store it in curPayInfo and
 * open the payment page for platform types 2 and 4. A second later they ask the user to confirm,
 * after which CheckOrder queries the order and, on success, PayFinish records the product. Every
 * request carries GetCommonParams, whose ids are cached in static fields, and the usage history is
 * a ';'-joined id string with the newest id first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BestHTTP;
using com.ootii.Messages;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A pending order: the trade number and order info issued by the server, plus the product, amount,
/// platform type and the random value sent with the request.
/// </summary>
public class PayInfo
{
    public string productid;

    public int out_trade_no;

    public string orderInfo;

    public int money;

    public string randomvalue;

    public int platformtype;
}

public class UserInfo
{
    private static string s_userIDMD5;

    private static int appVersion;

    public static PayInfo curPayInfo;

    public static bool HasPay(DataBase database)
    {
        // The key is the entry's iconurl, so entries that share an icon URL also share their
        // purchase state.
        string key = database.iconurl;
        string value = PlayerPrefs.GetString(key, string.Empty);
        if (!string.IsNullOrEmpty(value))
        {
            return true;
        }

        return false;
    }

    public static void PayFinish(DataBase database)
    {
        string key = database.iconurl;
        // Stores "true" under the iconurl; HasPay would accept any non-empty value.
        PlayerPrefs.SetString(key, "true");
        MessageDispatcher.SendMessageData(MessageCode.PAY_FINISH, key);
    }

    public static void PayFinish(string productid)
    {
        PlayerPrefs.SetString(productid, "true");
        MessageDispatcher.SendMessageData(MessageCode.PAY_FINISH, productid);

        // Only the literal product id "VIP" sets the VIP flag; the catalogue is rebuilt at once so
        // paid entries become available, and PAY_FINISH_VIP follows the general PAY_FINISH.
        if (productid.Equals("VIP"))
        {
            PlayerPrefs.SetInt("VIP", 1);
            DataAllSerias.Instance.SetAllDataBase();
            MessageDispatcher.SendMessageData(MessageCode.PAY_FINISH_VIP, productid);
        }
    }

    private static string s_userid = null;

    public static Dictionary<string, object> GetCommonParams()
    {
        Dictionary<string, object> commonParams = new Dictionary<string, object>();
        // imei and imsi both carry the Unity device id, mac is the constant from MacAddress, and
        // channel is the name of the platform enum.
        commonParams.Add("imei", SystemInfo.deviceUniqueIdentifier);
        commonParams.Add("imsi", SystemInfo.deviceUniqueIdentifier);
        commonParams.Add("mac", MacAddress());
        commonParams.Add("phone_model", SystemInfo.deviceModel);
        commonParams.Add("android_version", Application.version);
        commonParams.Add("channel", Application.platform.ToString());
        commonParams.Add("user_id", UserIDMD5());
        commonParams.Add("wx_open_id", string.Empty);
        commonParams.Add("token", string.Empty);
        commonParams.Add("app_version", AppVersion());
        commonParams.Add("package_name", Application.identifier);

        return commonParams;
    }

    public static String UserID()
    {
        if (s_userid == null)
        {
            // Built once per run from the device id, MacAddress and the bundle id joined by
            // underscores, then cached.
            s_userid = SystemInfo.deviceUniqueIdentifier + "_" + MacAddress() + "_" + Application.identifier;
        }

        return s_userid;
    }

    public static String UserIDMD5()
    {
        if (s_userIDMD5 == null)
        {
            // Computed once from UserID through Utils.UserMd5, then cached.
            s_userIDMD5 = Utils.UserMd5(UserID());
        }

        return s_userIDMD5;
    }

    public static String MacAddress()
    {
        return "00:00:00:00:00:00";
    }

    public static int AppVersion()
    {
        // 0 means not yet computed. The dots are removed and the rest is parsed, so "1.2.3"
        // becomes 123 and "1.10" becomes 110; any other non-digit character makes int.Parse throw.
        if (appVersion == 0)
        {
            string sapp = Application.version.Replace(".", string.Empty);
            appVersion = int.Parse(sapp);
        }

        return appVersion;
    }


    public static void Submit_device_info()
    {
        //提交用户数据
        var commonParams = GetCommonParams();
        // The command code is added to the shared parameters, and everything travels in the query
        // string of a GET request.
        commonParams.Add("cmd", Protocal.cmd_submit_device_info);
        string sParams = Utils.DictionaryToUrlParams(commonParams);
        string url = Protocal.URL_MAIN + sParams;

        HTTPRequest request = new HTTPRequest(new Uri(url), HTTPMethods.Get, (req, resp) =>
        {
            Hashtable jsonResult = MiniJSON.jsonDecode(resp.DataAsText) as Hashtable;
            var result = Convert.ToInt32(jsonResult["result"]);
            // Only result 0 is logged; other results are ignored.
            if (result == 0)
            {
                Debug.Log("submit success");
            }
        });
        request.Send();
    }


    public static void Pay(int money, string productid, int platformtype)
    {
        UILoading.Open("支付中...");
        var commonParams = GetCommonParams();
        // Command "6" is sent with a millisecond timestamp as random, the platform type, and the
        // amount as num; the random value is kept in the order.
        commonParams.Add("cmd", "6");
        string random = Utils.TimeMilliSecondStr();
        commonParams.Add("random", random);
        commonParams.Add("platform_type", platformtype);
        commonParams.Add("num", money);
        string sParams = Utils.DictionaryToUrlParams(commonParams);
        string url = Protocal.URL_MAIN_PAY + sParams;

        HTTPRequest request = new HTTPRequest(new Uri(url), HTTPMethods.Get, (req, resp) =>
        {
            // The loading overlay is closed first, before the response is inspected.
            MessageDispatcher.SendMessage(MessageCode.LOADING_FINISH);
            Hashtable jsonResult = MiniJSON.jsonDecode(resp.DataAsText) as Hashtable;
            var result = Convert.ToInt32(jsonResult["result"]);
            // Result 3 means an order was created; any other result shows a failure notice.
            if (result == 3)
            {
                curPayInfo = new PayInfo();
                curPayInfo.productid = productid;
                curPayInfo.money = money;
                curPayInfo.platformtype = platformtype;
                curPayInfo.out_trade_no = Convert.ToInt32(jsonResult["out_trade_no"]);
                curPayInfo.orderInfo = jsonResult["orderInfo"] as string;
                curPayInfo.randomvalue = random;

                // Types 4 and 2 open orderInfo as a URL; for other types nothing is opened, but
                // the confirm prompt still appears.
                if (platformtype == 4)
                {
                    Application.OpenURL(curPayInfo.orderInfo);
                }
                else if (platformtype == 2)
                {
                    Application.OpenURL(curPayInfo.orderInfo);
                }

                float delay = 1f;
                // One second later a prompt asks whether the payment succeeded; its callback runs
                // CheckOrder on the stored order.
                LeanTween.delayedCall(delay, () =>
                {
                    UIMessage.OpenUIPayFinish("订单是否支付成功?", (text) =>
                    {
                        CheckOrder(curPayInfo);
                    }, "提示", "支付完成", "关闭", TextAnchor.MiddleCenter);
                });
            }
            else
            {
                UIMessageTimer.OpenUI("获取订单失败", 3f);
            }
        });
        request.Send();
    }

    public static void CheckOrder(PayInfo payinfo)
    {
        var commonParams = GetCommonParams();
        // A fresh timestamp is sent rather than the order's randomvalue; out_trade_no identifies
        // the order.
        commonParams.Add("random", Utils.TimeMilliSecondStr());
        commonParams.Add("platform_type", payinfo.platformtype);
        commonParams.Add("out_trade_no", payinfo.out_trade_no);
        string sParams = Utils.DictionaryToUrlParams(commonParams);
        string url = Protocal.URL_MAIN_PAY_CHECK + sParams;

        HTTPRequest request = new HTTPRequest(new Uri(url), HTTPMethods.Get, (req, resp) =>
        {
            Hashtable jsonResult = MiniJSON.jsonDecode(resp.DataAsText) as Hashtable;
            var result = Convert.ToInt32(jsonResult["result"]);
            // Result 0 means paid; the product recorded is taken from curPayInfo, the order most
            // recently created by Pay or PurchaseVIP.
            if (result == 0)
            {
                UIMessageTimer.OpenUI("支付成功!", 1);
                UserInfo.PayFinish(curPayInfo.productid);
            }
            else
            {
                UIMessageTimer.OpenUI("支付未完成", 1);
            }
        });
        request.Send();
    }

    public static bool IsVip()
    {
        // Only the value 1 counts; a missing key defaults to 0.
        int v = PlayerPrefs.GetInt("VIP", 0);
        if (v == 1)
        {
            return true;
        }

        return false;
    }

    public static void ShowPurchaseVIP()
    {
        string desc = "火爆,成熟,清纯...应有尽有,快来试试看";
        UIMessagePayVipRequest.OpenUIPayVipRequest(desc, (text) =>
        {
            // VIP is bought on platform type 4 at the GetVipMoney price, and only when the
            // callback text equals the confirm button's label.
            if (text.Equals("解锁全部"))
            {
                PurchaseVIP(DataAllSerias.Instance.GetVipMoney(), 4);
            }
        }, "提示", "解锁全部", "取消", TextAnchor.MiddleCenter);
    }

    /// <summary>
    /// Works like Pay with the product id fixed to "VIP", so a confirmed check grants VIP through
    /// PayFinish.
    /// </summary>
    public static void PurchaseVIP(int money, int platformtype)
    {
        UILoading.Open("支付中...");
        var commonParams = GetCommonParams();
        commonParams.Add("cmd", "6");
        string random = Utils.TimeMilliSecondStr();
        commonParams.Add("random", random);
        commonParams.Add("platform_type", platformtype);
        commonParams.Add("num", money);
        string sParams = Utils.DictionaryToUrlParams(commonParams);
        string url = Protocal.URL_MAIN_PAY + sParams;

        HTTPRequest request = new HTTPRequest(new Uri(url), HTTPMethods.Get, (req, resp) =>
        {
            MessageDispatcher.SendMessage(MessageCode.LOADING_FINISH);
            Hashtable jsonResult = MiniJSON.jsonDecode(resp.DataAsText) as Hashtable;
            var result = Convert.ToInt32(jsonResult["result"]);
            if (result == 3)
            {
                curPayInfo = new PayInfo();
                curPayInfo.productid = "VIP";
                curPayInfo.money = money;
                curPayInfo.platformtype = platformtype;
                curPayInfo.out_trade_no = Convert.ToInt32(jsonResult["out_trade_no"]);
                curPayInfo.orderInfo = jsonResult["orderInfo"] as string;
                curPayInfo.randomvalue = random;

                if (platformtype == 4)
                {
                    Application.OpenURL(curPayInfo.orderInfo);
                }
                else if (platformtype == 2)
                {
                    Application.OpenURL(curPayInfo.orderInfo);
                }

                float delay = 1f;
                LeanTween.delayedCall(delay, () =>
                {
                    UIMessage.OpenUIPayFinish("是否支付成功?", (text) =>
                    {
                        CheckOrder(curPayInfo);
                    }, "提示", "支付完成", "关闭", TextAnchor.MiddleCenter);
                });
            }
            else
            {
                UIMessageTimer.OpenUI("获取订单失败", 3f);
            }
        });
        request.Send();
    }

    public static List<DataBase> GetMyHistory()
    {
        List<DataBase> data = new List<DataBase>();
        string hisids = PlayerPrefs.GetString(ConstSettings.USE_HISTORY, string.Empty);
        if (string.IsNullOrEmpty(hisids))
        {
            // Without any history, every unlocked entry is returned in catalogue order.
            data = DataAllSerias.Instance.GetAllUnlockDataBase();
        }
        else
        {
            // Ids from the history come first, in history order, skipping duplicates and ids that
            // are not unlocked; the remaining unlocked entries follow in catalogue order. With
            // history "b;a;b" and unlocked entries a, b, c, the result is b, a, c.
            string[] allvalue = hisids.Split(';');
            // A copy of the unlocked list, so removing entries here leaves the catalogue
            // untouched.
            List<DataBase> listAllDatabase = DataAllSerias.Instance.GetAllUnlockDataBase();
            foreach (string id in allvalue)
            {
                DataBase temp = DataAllSerias.Instance.GetUnlockDataBaseByID(id);
                if (temp != null && !data.Contains(temp))
                {
                    data.Add(temp);
                    listAllDatabase.Remove(temp);
                }
            }

            data.AddRange(listAllDatabase);
        }

        return data;
    }

    public static void AddToMyHistoryList(DataBase database)
    {
        string hisids = PlayerPrefs.GetString(ConstSettings.USE_HISTORY, string.Empty);
        if (string.IsNullOrEmpty(hisids))
        {
            hisids = String.Empty + database.id;
        }
        else
        {
            // The new id goes in front, so the most recent use comes first; repeated ids are kept
            // here and filtered out by GetMyHistory when read.
            hisids = database.id + ";" + hisids;
        }

        PlayerPrefs.SetString(ConstSettings.USE_HISTORY, hisids);
    }
}
