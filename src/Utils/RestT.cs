/*
 * Plain data containers with public fields and no behaviour, grouped as matching request and
 * response pairs. Every response class opens with an int Result and a string Message, and the
 * other fields carry the payload.
 */
using System;
using System.Collections.Generic;

namespace brabevel.utils
{
    /// <summary>
    /// Below the extension marker, the profile adds collections of selected sites keyed by string,
    /// past jobs and message texts, alongside the single running Job.
    /// </summary>
    public class rest_UserProfile_Res
    {
        //基本字段
        public int Result;
        public string Message;
        public string UserID;
        public string UserName;
        public int VIP;
        public string Mobile;
        public DateTime RegistTime;
        /// <summary>
        /// LeftLiveTime is 64-bit while TotalLiveTime is int, so the remaining amount can exceed
        /// the int range that the total cannot.
        /// </summary>
        public Int64 LeftLiveTime;
        public int TotalLiveTime;
        public string DLStream;  //直播拉流的地址
        public string PushServer;//推流用的服务器
        public string PushCode;//推流码
        public Job RunJob;
        public int NewUserMsg; //是否有用户消息
        //扩展字段
        public Dictionary<string, LiveSite> SelectedSites;
        public List<Job> HistoryJobs;
        public List<string> UserMessages;
    }

    public class rest_CreateTrade_Req
    {
        public string UserID;
        public float Price;
        public int LiveTime;
        /// <summary>
        /// Total is stored separately from Price and LiveTime, and nothing here computes or checks
        /// it against them.
        /// </summary>
        public float Total;
        public int Channel;
        public bool AcceptUpgrade;
    }

    public class rest_CreateTrade_Res
    {
        public int Result;
        public string Message;
        public string OutTradeNo;
        public string TradeInfo;//服务器生成的支付宝订单信息，返回给客户端
        public string QRImage;//微信 二维码BASE64
        /// <summary>
        /// The response offers three payment forms: an order-info string, a base64 QR image and a
        /// key-value map.
        /// </summary>
        public Dictionary<string, string> WXTradeInfo;
    }

    public class rest_QueryTrade_Req
    {
        public string UserID;
        public string OutTradeNo;
    }
    public class rest_QueryTrade_Res
    {
        public int Result;
        public string Message;
        public int TradeStatus;
    }

    public class rest_GetAllSites_Req
    {
        public string UserID; //用户ID
    }

    public class rest_GetAllSites_Res
    {
        //基本字段
        public int Result;
        public string Message;
        public Dictionary<string,LiveSite> SiteList;
    }

    public class rest_QRLogin_Req
    {
        public int Cmd;
        public string Code;
        public string UID;
    }

    public class rest_QRLogin_Res
    {
        public int Result;
        public string Message;
        public string QRImage;
        public string QRCode;
        public string UID;
        public string SessionID;
    }
}
