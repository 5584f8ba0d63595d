/*
 * Drives the Host through the VIP purchase flow against the asset server, which records each order
 * and lets a test mark one as paid with MarkPaid. The tests check the pay boxes and toasts, the
 * server's order list and whether VIP reached PlayerPrefs.json. In the paid case the order is
 * marked while the Host waits at its OpenURL line. The single-item case runs the pay code in this
 * process, with HTTP routed to the server.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using UnityEngine;
using Xunit;

public class PurchaseTests
{
    /// <summary>
    /// Waits for startup, then opens the full series list.
    /// </summary>
    const string OpenAll = "wait 3\nsend UIShowListSerias BtnClickShowSerias\nwait 1\n";

    static string After(string output, string command)
    {
        // Returns everything from the first echo of command to the end; IndexOf gives -1 when the
        // echo is missing, and Substring then throws.
        return output.Substring(output.IndexOf("> " + command));
    }

    static string Prefs(HostRun host)
    {
        string file = Path.Combine(host.Data, "PlayerPrefs.json");
        // An absent prefs file reads as empty, so checks for a missing VIP pass.
        return File.Exists(file) ? File.ReadAllText(file) : string.Empty;
    }

    [Fact]
    public void UnpaidPurchaseLeavesTheUserWithoutVip()
    {
        using var host = new HostRun();
        string output = host.Run(OpenAll
            + "pointer UIAllSerias/panelRoot/ScrollView drag 0 0 0 640\npointer UIAllSerias/panelRoot/ScrollView enddrag 0 0\ntree UIMessagePayVipRequest/panelTrans\n"
            + "pointer UIAllSerias/panelRoot/ScrollView drag 0 0 0 640\npointer UIAllSerias/panelRoot/ScrollView enddrag 0 0\nwait 1\ntree UIMessagePayVipRequest\n"
            + "send UIMessagePayVipRequest clickCancel\ntree UIMessagePayVipRequest\n"
            + "send GridDataBaseForUIAllSeriasVip ClickVip\nwait 1\nsend UIMessagePayVipRequest clickOK\n"
            + "wait 1.5\ntree UIMessagePayFininsh\nsend UIMessagePayFininsh clickOK\nwait 0.5\ntree UIMessageTimer\n"
            + "tree UIAllSerias\n");
        // Right after the first drag no pay box is open; the second drag and a 1 s wait bring it
        // up.
        Assert.Contains("enddrag 0 0\n0.5\n> tree UIMessagePayVipRequest/panelTrans\nerror: not found", output);
        string box = After(output, "tree UIMessagePayVipRequest\n");
        Assert.Contains("btn1Text \"解锁全部\"", box);
        string drag = After(output, "pointer UIAllSerias");
        Assert.Contains("gifPlayer init " + Path.Combine(host.Data, "vip1.gif"), drag);
        Assert.Contains("gifPlayer play", drag);
        Assert.Contains("error: not found: UIMessagePayVipRequest", After(output, "send UIMessagePayVipRequest clickCancel"));
        // Exactly one order was placed, and its number appears in the pay URL.
        string order = Assert.Single(host.Server.Orders);
        Assert.Contains("OpenURL: http://pay1.example/pay/order.jsp?out_trade_no=" + order, output);
        Assert.Contains("text \"是否支付成功?\"", After(output, "tree UIMessagePayFininsh"));
        // Confirming while the server holds no payment gives the unfinished toast, and the list
        // keeps its VIP entry.
        Assert.Contains("text \"支付未完成\"", After(output, "tree UIMessageTimer"));
        string all = After(output, "tree UIAllSerias");
        Assert.Contains("GridDataBaseForUIAllSeriasVip", all);
        Assert.DoesNotContain("Effect 02", all);
        Assert.DoesNotContain("VIP", Prefs(host));
    }

    [Fact]
    public void PaidPurchaseMakesTheUserVipAndListsThePaidEntries()
    {
        using var host = new HostRun();
        // When the OpenURL line is printed, the order is marked paid before the rest of the script
        // is written.
        string output = host.Run(OpenAll + "send GridDataBaseForUIAllSeriasVip ClickVip\nwait 1\nsend UIMessagePayVipRequest clickOK\n",
            "OpenURL:", () => host.Server.MarkPaid(host.Server.Orders[0]),
            "wait 1.5\nsend UIMessagePayFininsh clickCancel\nwait 0.5\ntree UIMessageTimer\ntree UIAllSerias\n"
            + "send UIAllSerias BtnClickBack\nwait 2\ntree UIShowListSerias\n");
        // Even the finish box's cancel button reports the marked order as paid.
        Assert.Contains("text \"支付成功!\"", After(output, "tree UIMessageTimer"));
        string all = After(output, "tree UIAllSerias");
        Assert.Contains("Effect 02", all);
        Assert.DoesNotContain("GridDataBaseForUIAllSeriasVip", all);
        string list = After(output, "tree UIShowListSerias");
        // Back on the series screen, all five series show with no lock.
        Assert.Equal(5, list.Split("GridSeriasDataBase\n").Length - 1);
        Assert.DoesNotContain("imageLock", list);
        Assert.Contains("\"VIP\":1", Prefs(host));
    }

    [Fact]
    public void RefusedOrderShowsOrderFailure()
    {
        string www = HostRun.CopyWww();
        string config = Path.Combine(www, "u3d", "AssetBundles", "1.0", "config.txt");
        // A vipmoney of -1 in this copied config makes the server refuse the order.
        File.WriteAllText(config, File.ReadAllText(config).Replace("\"vipmoney\": 990", "\"vipmoney\": -1"));
        using var host = new HostRun(www);
        string output = host.Run(OpenAll + "send GridDataBaseForUIAllSeriasVip ClickVip\nwait 1\nsend UIMessagePayVipRequest clickOK\nwait 0.5\ntree UIMessageTimer\nwait 1.5\ntree\n");
        Assert.Contains("text \"获取订单失败\"", After(output, "tree UIMessageTimer"));
        Assert.Empty(host.Server.Orders);
        Assert.DoesNotContain("OpenURL", output);
        // With no order there is no pay URL and no finish box.
        Assert.DoesNotContain("UIMessagePayFininsh", After(output, "tree\n"));
    }

    [Fact]
    public void SingleItemPurchaseIsStoredForItsProductOnlyWhenPaid()
    {
        using var host = new HostRun();
        IWebProxy proxy = HttpClient.DefaultProxy;
        // Routes this process's HTTP through the server; the finally restores the previous proxy.
        HttpClient.DefaultProxy = new WebProxy(host.Server.Url);
        try
        {
            Player.Reset();
            Application.SetPersistentDataPath(host.Data);
            var item = new DataBase { id = "102", iconurl = "icons/effect02.png" };
            // The callback pays only when the box reports its OK label, placing a payment of 300
            // for the item's icon url.
            UIMessage.OpenUIPayRequest("Effect 02", t =>
            {
                if (t == "购买")
                {
                    UserInfo.Pay(300, item.iconurl, 4);
                }
            }, "提示", "购买", "取消");
            GameObject.Find("UIMessagePayRequest").SendMessage("clickOK");
            // Waits up to 10 for the order to reach the server before marking it paid.
            Assert.True(Player.Until(() => host.Server.Orders.Count == 1, 10));
            host.Server.MarkPaid(host.Server.Orders[0]);
            Player.Run(1.5f);
            Assert.Equal("订单是否支付成功?", GameObject.Find("UIMessagePayFininsh/text").GetComponent<UnityEngine.UI.Text>().text);
            GameObject.Find("UIMessagePayFininsh").SendMessage("clickOK");
            Player.Run(0.5f);
            // A paid single item is recorded for that item without making the user VIP.
            Assert.True(UserInfo.HasPay(item));
            Assert.False(UserInfo.IsVip());
        }
        finally
        {
            HttpClient.DefaultProxy = proxy;
            Player.Reset();
        }
    }
}
