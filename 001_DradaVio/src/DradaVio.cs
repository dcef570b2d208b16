/*
 * Public static facade for an analytics client. The app calls ReportAppLaunch first. That call
 * builds the parameter factory inside the one shared DradaVioServer, resends today's failed
 * uploads and starts a daily heartbeat loop. Later reports for page loads, purchases, exceptions,
 * custom events and VIP changes go through that server, which turns each into a model via the
 * factory and hands it to PostClient together with the database folder given at launch. Reports
 * made before launch are dropped, with only a debug-mode warning. Every public entry point catches
 * its own exceptions and raises them through ExceptionAction, which RegisterThrowExceptionToGA can
 * forward to Google Analytics.
 */
using Microsoft.Win32;
using DradaVio.MsgModels;
using DradaVio.Utils;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;

namespace DradaVio
{
    public static class BelviLixAnalysisManager
    {
        /// <summary>
        /// 有可能影响功能使用的异常
        /// </summary>
        public static event Action<Exception> ExceptionAction;

        /// <summary>
        /// Wraps a plain message in an Exception so subscribers always receive one type; with no
        /// subscriber the call does nothing.
        /// </summary>
        internal static void InvokeException(string exceptionMessage)
        {
            ExceptionAction?.Invoke(new Exception(exceptionMessage));
        }

        internal static void InvokeException(Exception exception)
        {
            ExceptionAction?.Invoke(exception);
        }

        /// <summary>
        /// The one server shared by all static methods; its factory stays null until
        /// ReportAppLaunch has run, so every other report except AddUserInfoKeyValue depends on
        /// that call.
        /// </summary>
        static DradaVioServer service = new DradaVioServer();

        /// <summary>
        /// Goes through a static member of the factory, so it does not need ReportAppLaunch to have
        /// run first.
        /// </summary>
        public static void AddUserInfoKeyValue(string key,string value)
        {
            service.AddUserInfoKeyValue(key, value);
        }

        /// <summary>
        /// App 启动 
        /// </summary>
        /// <param name="appName"></param>
        /// <param name="appVersion"></param>
        /// <param name="channelName">根据渠道:google_play;xiaomi_store;huawei_store;wandoujia_store;windows_store;direct_package;</param>
        /// <param name="firstInstall">第一次安装app的时间（秒^GMT+1）</param>
        /// <param name="lastUpdate">最近一次app更新版本时间（秒^GMT+1）</param>
        /// <param name="dbFolderName">本地数据库名称，若多个应用同时调用组件，需要设置不同名称</param>
        public static void ReportAppLaunch(string appName, string appVersion, DataServicesPlatform channelName, long firstInstall, long lastUpdate, string dbFolderName,bool isVip,bool isActiveTag=true)
        {
            // Order matters: the launch call creates the factory that ReportOldRecords and the
            // heartbeat read, so if it throws, neither later step runs. Each call that gets past
            // the launch step starts another heartbeat loop.
            try
            {
                // The enum member's name, not its number, is sent as the channel.
                service.ReportAppLaunch(appName, appVersion, channelName.ToString(), firstInstall, lastUpdate, dbFolderName,isVip, isActiveTag);
                service.ReportOldRecords();
                ReportHeatbeat();
            }
            catch (Exception e)
            {
                InvokeException(e);
            }
        }



        /// <summary>
        /// Background loop: it sends one heartbeat, then backs off by powers of four. It keeps
        /// going until a heartbeat succeeds for the current Beijing date or the next wait would
        /// cross midnight. Then it sleeps until a few minutes after the next Beijing midnight and
        /// starts the cycle again. An exception from the send ends the loop for good.
        /// </summary>
        static void ReportHeatbeat()
        {
            new Task(async () =>
            {
                var lauchBJDate = EnvironmentHelper.GetBeijingTimeNow.Date;
                // Base of the backoff; pow starts at 1 and is raised before use, so the waits are
                // 16 s, 64 s, 256 s, 1024 s and so on.
                float sleepTime = 4;
                int pow = 1;
                bool todaySuccess = false;

                // Whole seconds added to every backoff wait; zero on the launch day, then reset to
                // a value from 1 to 999 each time a new Beijing date begins.
                int random = 0;
                while (true)
                {
                    try
                    {
                        // Can take about ten minutes (see ReportHeartBeat); false means no
                        // confirmation arrived in that time.
                        var suc = await service.ReportHeartBeat();
                        if (suc)
                        {
                            if(OutPutWindow.IsDebugModel)
                                OutPutWindow.AddDebugInfo($"成功发送心跳，睡眠到第二天");
                            todaySuccess = true;
                        }
                            
                        if (OutPutWindow.IsDebugModel)
                            OutPutWindow.AddDebugInfo($"心跳发送完成 结果为{suc}");
                    }
                    catch (Exception e)
                    {
                        InvokeException(e);
                        // Stops the loop permanently; no more heartbeats are sent until
                        // ReportAppLaunch starts a new loop.
                        break;
                    }
                    pow += 1;
                    // Example: on the first pass pow becomes 2, giving 4^2 × 1000 = 16000 ms plus
                    // random × 1000 ms.
                    int powDelay = (int)(Math.Pow(sleepTime, pow) * 1000) + random*1000;

                    //如果睡眠时间 已经到了第二天 或者 一天已经至少上传过一次心跳 
                    //就设置为次日 00：00 + 一分钟 - 五分钟 

                    if (EnvironmentHelper.GetBeijingTimeNow.AddMilliseconds(powDelay).Date > lauchBJDate )
                    {
                        powDelay = (int)Math.Abs((lauchBJDate.AddDays(1) - EnvironmentHelper.GetBeijingTimeNow).TotalMilliseconds);
                        powDelay += new Random(powDelay).Next(60000, 300000);
                        if(OutPutWindow.IsDebugModel)
                         OutPutWindow.AddDebugInfo($"睡眠延时{powDelay}");
                    }

                    else if (todaySuccess)
                    {
                        powDelay = (int)Math.Abs((lauchBJDate.AddDays(1) - EnvironmentHelper.GetBeijingTimeNow).TotalMilliseconds);
                        powDelay += new Random(powDelay).Next(60000, 300000);
                        if (OutPutWindow.IsDebugModel)
                            OutPutWindow.AddDebugInfo($"睡眠延时{powDelay}");
                    }

                    // After the wait, a new Beijing date resets the backoff to 4^2, clears the
                    // success flag and picks a fresh random offset; otherwise the loop tries again
                    // with the next power.
                    await Task.Delay(powDelay);
                    if (EnvironmentHelper.GetBeijingTimeNow.Date > lauchBJDate)
                    {
                        lauchBJDate = EnvironmentHelper.GetBeijingTimeNow.Date;
                        pow = 1;
                        random = new Random(powDelay).Next(1,1000);
                        todaySuccess = false;
                    }
                }
            }, TaskCreationOptions.LongRunning).Start(); 
        }

        /// <summary>
        /// The category is sent as its integer value in string form.
        /// </summary>
        public static void ReportPurchase(PurchaseEventParamModel.PurchaseCategory category, int amount, string unit, string channel, string orderNo, bool suc,string purchaseSource)
        {
            try
            {
                service.ReportPurchase(((int)category).ToString(), amount, unit, channel, orderNo, suc, purchaseSource);
            }
            catch (Exception e)
            {
                InvokeException(e);
            }
        }


        /// <summary>
        /// 错误异常
        /// </summary>
        /// <param name="exception"></param>
        [Obsolete("后台重新定义了的异常的字段,老的方式已经不在适用，请更换为 ReportFormalException ",false)]
        public static void ReportException(Exception exception)
        {
            // Chains the outer and all inner exceptions in order, with no separator between
            // entries. The result is cut to 200 characters, which often leaves only the outermost
            // message and part of its stack.
            var message = string.Empty;
            while (exception != null)
            {
                message += "Message:" + exception.Message + " \r\n Stack:" + exception.StackTrace;
                exception = exception.InnerException;
            }
            if (message.Length > 200)
            {
                message = message.Substring(0, 200);
            }
            try
            {
                service.ReportException(message);
            }
            catch (Exception e)
            {
                InvokeException(e);
            }
        }

        /// <summary>
        /// 上报程序异常
        /// </summary>
        /// <param name="exception"></param>
        /// <param name="className">传递当前类的名称</param>
        /// <param name="func">传递当前方法名称</param>
        /// <param name="code">传递一段对应的代码</param>
        public static void ReportFormalException(Exception exception, string className = null, string func = null, string code = null)
        {
            // Same chaining as ReportException but capped at 5000 characters; the optional class,
            // method and code strings are passed on unchanged.
            var message = string.Empty;
            while (exception != null)
            {
                message += "Message:" + exception.Message + " \r\n Stack:" + exception.StackTrace;
                exception = exception.InnerException;
            }
            if (message.Length > 5000)
            {
                message = message.Substring(0, 5000);
            }
            try
            {
                service.ReportFormalException(message, className,func,code);
            }
            catch (Exception e)
            {
                InvokeException(e);
            }
        }

        //添加发送Google异常
        #region 异常捕捉
        private static string _gahost= "http://www.google-analytics.com/collect";
        private static string _gaAppId = string.Empty;
        private static string _gaAppName = string.Empty; 

        /// <summary>
        /// Stores the ids and adds one more subscription on each call, so calling it twice forwards
        /// every exception twice.
        /// </summary>
        public static void RegisterThrowExceptionToGA(string gaAppId,string gaAppName)
        {
            _gaAppId = gaAppId;
            _gaAppName = gaAppName;
            ExceptionAction += BelviLixAnalysisManager_ExceptionAction;
        }

        /// <summary>
        /// Runs for every exception raised through ExceptionAction, including failures of the
        /// reporting calls themselves.
        /// </summary>
        private static void BelviLixAnalysisManager_ExceptionAction(Exception obj)
        {
            service.ReportExceptionToGA(_gaAppName,_gaAppId,obj);

        }
        #endregion


        /// <summary>
        /// 页面载入
        /// </summary>
        /// <param name="pageName"></param>
        public static void ReportPageLoad(string pageName)
        {
            try
            {
                service.ReportPageLoad(pageName);
            }
            catch (Exception e)
            {
                InvokeException(e);
            }
        }

        /// <summary>
        /// 自定义事件
        /// </summary>
        /// <param name="eventName"></param>
        /// <param name="eventParams"></param>
        public static void ReportCustomEvent(string eventName, List<KeyValuePair<string, object>> eventParams)
        {
            try
            {
                // A null list becomes an empty one, so the server never receives null parameters.
                if (eventParams != null)
                {
                    service.ReportCustomEvent(eventName, eventParams);
                }
                else
                {
                    service.ReportCustomEvent(eventName, new List<KeyValuePair<string, object>>());
                }
            }
            catch (Exception e)
            {
                InvokeException(e);
            }
        }


        /// <summary>
        /// 通知vip发生变动
        /// </summary>
        /// <param name="isVip"></param>
        public static void NotifyVipChanged(bool isVip)
        {
            try
            {
                service.NotifyVipChanged(isVip);
            }
            catch (Exception e)
            {
                InvokeException(e);
            }
        }

    }

    /// <summary>
    /// Builds and posts messages for the facade. It holds the factory created at launch, which
    /// carries the app details, VIP flag and database folder that every later post uses.
    /// </summary>
    internal class DradaVioServer
    {
        BelviLixParamFactory factory;
        public void ReportAppLaunch(string appName, string appVersion, string channelName, long firstInstall, long lastUpdate, string dbFolderName, bool isVip,bool isActiveTag)
        {
            // Replaces any earlier factory, so a second launch changes the details used by all
            // later reports.
            factory = new BelviLixParamFactory(appName, appVersion, channelName, firstInstall, lastUpdate,isVip, dbFolderName,isActiveTag);

            var parm = factory.GetModelByLaunchEvent();
            PostClient.Instance.Post(parm,dbFolderName);
        }

        public void AddUserInfoKeyValue(string key, object value)
        {
            BelviLixParamFactory.AddUserInfo(key, value);
        }

        //只尝试加载当天失败的记录
        public void ReportOldRecords()
        {
            // Returns only rows stored under today's Beijing date; older failures stay in the
            // database and are not retried here.
            var table = DBHelper.GetUploadFailStringForToday(factory._dbFolder);
            if (table.Length > 0)
            {
                foreach (var tr in table)
                {
                    var param = JsonConvert.DeserializeObject<BelviLixAnalysisParamModel>(tr, PostClient.StoreSettings);
                    // Posted with MsgKind.ReSend instead of the default kind the other posts use.
                    PostClient.Instance.Post(param, this.factory._dbFolder, PostClient.MsgKind.ReSend);
                }
            }
        }

        public void NotifyVipChanged(bool isVip)
        {
            // Without a factory the change is lost, apart from a debug-mode warning; otherwise the
            // VIP flag the factory carries is the one given to ReportAppLaunch.
            if (factory != null)
            {
                factory.UpdateVipValue(isVip);
            }
            else
            {
                if (OutPutWindow.IsDebugModel)
                    OutPutWindow.AddDebugInfo("Warning ----------------- 在发送请求前，请确保AppLauch");
            }
        }

        public void ReportPageLoad(string pageName)
        {
            if (factory != null)
            {
                var param = factory.GetModelByPageLoaded(pageName);
                PostClient.Instance.Post(param, factory._dbFolder);
            }
            else
            {
                if (OutPutWindow.IsDebugModel)
                    OutPutWindow.AddDebugInfo("Warning ----------------- 在发送请求前，请确保AppLauch");
            }

        }

        public void ReportPurchase(string category, int amount, string unit, string channel, string orderNo, bool suc, string purchaseSource)
        {
            if (factory != null)
            {
                // A null source is replaced by the direct-purchase label before the model is
                // built.
                if (purchaseSource==null)
                {
                    purchaseSource = "直接购买";
                }
                var param = factory.GetModelByPurchase(category,amount,unit,channel,orderNo,suc, purchaseSource);
                PostClient.Instance.Post(param,factory._dbFolder);
            }
            else
            {
                if (OutPutWindow.IsDebugModel)
                    OutPutWindow.AddDebugInfo("Warning ----------------- 在发送请求前，请确保AppLauch");
            }
        }

        /// <summary>
        /// 发送完整异常
        /// </summary>
        /// <param name="exception"></param>
        public void ReportException(string exception)
        {
            if (factory != null)
            {
                var param = factory.GetModelByException(exception);
                PostClient.Instance.Post(param, factory._dbFolder);
            }
            else
            {
                if (OutPutWindow.IsDebugModel)
                    OutPutWindow.AddDebugInfo("Warning ----------------- 在发送请求前，请确保AppLauch");
            }
        }

        /// <summary>
        /// 发送异常消息
        /// </summary>
        /// <param name="exception"></param>
        public void ReportFormalException(string exception,string className,string funcName,string code)
        {
            if (factory != null)
            {
                var param = factory.GetModelByFormalException(exception,className,funcName,code);
                PostClient.Instance.Post(param, factory._dbFolder);
            }
            else
            {
                if (OutPutWindow.IsDebugModel)
                    OutPutWindow.AddDebugInfo("Warning ----------------- 在发送请求前，请确保AppLauch");
            }
        }

        /// <summary>
        /// 心跳包，判断成功直接成功
        /// 未得到结果，则每隔5秒检查一次，最多检查121次
        /// </summary>
        public Task<bool> ReportHeartBeat()
        {
            // Runs on a pool thread. It posts one heartbeat, then polls PostClient.SucHeart for
            // the result stored under this message's UUID.
            return Task.Run(() =>
            {
                int i = 0;
                var param = factory.GetModelByHeartBeat();
                PostClient.Instance.Post(param, factory._dbFolder);
                // The loop checks for i = 0 through 120, so up to 121 checks with a 5 s wait after
                // each miss. That is about 605 s before it gives up with false.
                do
                {
                    {
                        // A missing key means no result yet; a stored false is returned at once as
                        // a failure.
                        if (PostClient.Instance.SucHeart.TryGetValue(param.EventParam.UUID, out var suc))
                        {
                            return suc;
                        }
                    }

                    //没找到的话，等待5秒后再次检查
                    Task.Delay(5000).Wait();
                    i++;
                } while (i <= 120);
                return false;
            });
        }

        public void ReportCustomEvent(string eventName, List<KeyValuePair<string, object>> eventParams)
        {
            if (factory != null)
            {
                var param = factory.GetModelByCustomEvent(eventName, eventParams);
                PostClient.Instance.Post(param, factory._dbFolder);
            }
            else
            {
                if (OutPutWindow.IsDebugModel)
                    OutPutWindow.AddDebugInfo("Warning ----------------- 在发送请求前，请确保AppLauch");
            }
        }

        /// <summary>
        /// Sends the exception as a GET event hit with every field in the query string. The page
        /// name, message and stack trace are URL-encoded; the tracking id and the factory's user id
        /// are inserted as they are.
        /// </summary>
        internal void ReportExceptionToGA(string gaAppName,string gaAppUAID, Exception obj)
        {
            var _url_host = "http://www.google-analytics.com/collect";

            var dic = new Dictionary<string,string>();
            dic.Add("dp", HttpUtility.UrlEncode(gaAppName));
            dic.Add("v","1");
            dic.Add("tid", gaAppUAID);
            dic.Add("cid", factory.GetUserId());
            dic.Add("t", "event");
            dic.Add("ec", "exception_belvilix_exception");

            if (obj!=null && !string.IsNullOrWhiteSpace(obj.Message))
                dic.Add("ea", HttpUtility.UrlEncode(obj.Message));
            if (obj != null && !string.IsNullOrWhiteSpace(obj.StackTrace))
                dic.Add("el", HttpUtility.UrlEncode(obj.StackTrace));

            // Every exception carries the same event value, 100.
            dic.Add("ev", "100");

            // Pairs are joined in insertion order, e.g. dp=...&v=1&tid=...&cid=...&t=event&ec=....
            var postData = string.Join("&", dic.Select(v => $"{v.Key}={v.Value}"));

            RestClient client = new RestClient();
            var request = new RestRequest(_url_host + $"?{postData}", Method.GET);

            client.Execute(request);
        }
    }
}
