/*
 * Holds the catalogue parsed from JSON: a list of series, each with content entries, plus a VIP
 * price and a release flag. ParseJsonData replaces the lazily created singleton only when the
 * parsed data has a non-null version. It then calls SetAllDataBase, which flattens every series
 * into one list of the entries the current user may open, so paid entries appear only once VIP is
 * granted. That flat list is private, so JsonUtility neither writes nor reads it. It stays null
 * until SetAllDataBase runs, and SetAllDataBase must run again whenever VIP status changes.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using com.ootii.Messages;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using Sequence = DG.Tweening.Sequence;

[Serializable]
public class DataAllSerias
{
    private static DataAllSerias instance;

    public string version;

    public List<DataSerias> listAllSerias;

    public int defaultIndex;

    public int vipmoney;

    public int release;

    private List<DataBase> listAllDataBase;

    public DataAllSerias()
    {
    }

    /// <summary>
    /// Before any successful ParseJsonData, this returns an empty instance whose lists are null.
    /// </summary>
    public static DataAllSerias Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new DataAllSerias();
            }

            return instance;
        }
    }

    public int GetVipMoney()
    {
        // A price that is missing or zero in the JSON falls back to 9900.
        if (vipmoney == 0)
        {
            vipmoney = 9900;
        }

        return vipmoney;
    }

    public bool IsDebug()
    {
        // If release is left out of the JSON it reads as 0, so the build counts as debug unless
        // release is set to a non-zero value.
        if (release == 0)
        {
            return true;
        }

        return false;
    }

    public static bool ParseJsonData(string jsontext)
    {
        try
        {
            DataAllSerias data = JsonUtility.FromJson<DataAllSerias>(jsontext);
            if (data == null)
            {
                return false;
            }

            // version is the validity marker: JSON that parses but lacks it is rejected, and the
            // previous instance stays in place.
            if (data.version == null)
            {
                return false;
            }

            // The flat list is built before the assignment, so Instance does not return the new
            // data without its list.
            data.SetAllDataBase();
            instance = data;
            return true;
        }
        catch (Exception e)
        {
            // Parse errors are shown to the user in a dialog, and the method reports false.
            UIMessage.OpenUI(e.ToString(), null, "提示", "OK", "CANCEL", TextAnchor.MiddleCenter);
        }

        return false;
    }

    public void SetAllDataBase()
    {
        // Clearing empties the old list for anyone still holding that same reference;
        // GetAllUnlockDataBase hands out copies, so its callers are unaffected.
        if (listAllDataBase != null)
        {
            listAllDataBase.Clear();
        }

        List<DataBase> listResult = new List<DataBase>();

        foreach (DataSerias series in listAllSerias)
        {
            listResult.AddRange(series.GetAviableDataBase());
        }

        listAllDataBase = listResult;
    }

    public string ToJson()
    {
        return JsonUtility.ToJson(this);
    }

    public DataSerias GetDataSeriasByDataBase(DataBase database)
    {
        foreach (DataSerias s in listAllSerias)
        {
            // Contains compares references, because DataBase does not override Equals, so only an
            // entry from this catalogue matches, not an equal copy of one.
            if (s.listDataBase.Contains(database))
            {
                return s;
            }
        }

        return null;
    }

    public List<DataBase> GetAllUnlockDataBase()
    {
        List<DataBase> data = new List<DataBase>();
        // Returns a fresh copy, so callers such as GetMyHistory may remove items without touching
        // the catalogue; before SetAllDataBase has run the copy is empty.
        if (listAllDataBase != null)
        {
            data.AddRange(listAllDataBase);
        }

        return data;
    }

    public DataBase GetUnlockDataBaseByID(string id)
    {
        // Expects SetAllDataBase to have run first; the id match is exact, the first hit wins, and
        // an id that is not unlocked for this user gives null.
        foreach (DataBase database in listAllDataBase)
        {
            if (database.id.Equals(id))
            {
                return database;
            }
        }

        return null;
    }
}

[Serializable]
public class DataBase
{
    public string id = String.Empty;

    public string title;

    public string desc;

    public string bgcolor = String.Empty;

    public string bgtitlecolor = String.Empty;

    public string name = String.Empty;

    public string assetbundleName = String.Empty;

    public string prefabName = String.Empty;

    public string uiName = String.Empty;

    /// <summary>
    /// UserInfo also uses this value as the PlayerPrefs key that records a purchase of the entry.
    /// </summary>
    public string iconurl = String.Empty;

    /// <summary>
    /// EffectVideoTemplateMono uses this value as the download file name, the message key and the
    /// URL path.
    /// </summary>
    public string videourl = String.Empty;

    public string gifurl = String.Empty;

    public bool bpay;

    public int money;
}

[Serializable]
public class DataSerias
{
    public List<DataBase> listDataBase;

    public string title = String.Empty;

    public string desc = String.Empty;

    public string imageCoverUrl = String.Empty;

    public string videoCoverUrl = String.Empty;

    public DataSerias()
    {
    }

    public List<DataBase> GetAviableDataBase()
    {
        List<DataBase> listresult = new List<DataBase>();

        // Free entries always pass; entries with bpay set pass only if UserInfo.IsVip is true at
        // the moment of the call.
        foreach (DataBase data in listDataBase)
        {
            if (data.bpay)
            {
                if (!UserInfo.IsVip())
                {
                    continue;
                }
            }

            listresult.Add(data);
        }

        return listresult;
    }

    public DataBase GetVipDataBaseRandom()
    {
        List<DataBase> list = new List<DataBase>();
        foreach (DataBase b in listDataBase)
        {
            if (b.bpay)
            {
                list.Add(b);
            }
        }

        // With no paid entries this falls back to the first entry; Random.Range with int bounds
        // excludes the upper bound, so three paid entries give index 0, 1 or 2.
        if (list.Count < 1)
        {
            return listDataBase[0];
        }

        return list[Random.Range(0, list.Count)];
    }
}
