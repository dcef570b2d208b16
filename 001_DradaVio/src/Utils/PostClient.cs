/*
 * Queues event records and delivers them from a background thread. Post enqueues under a lock and
 * signals an AutoResetEvent. The worker loop dequeues one item at a time and hands it to a Task,
 * and waits on the event when the queue is empty. Each task tries Send up to three times, then
 * settles the record by kind: resent records that succeed are deleted from the store, and
 * first-time records that still fail are saved there. Heartbeat results go into SucHeart.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using RestSharp;
using Newtonsoft.Json.Linq;
using DradaVio.MsgModels;
using System.Net;
using System.IO;
using System.Text;
using System.IO.Compression;
using DradaVio;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Reflection;

namespace DradaVio.Utils
{
    public class PostClient
    {
        const string url = "https://analytics.example";
        const string url1 = "http://203.0.113.10";
        const string api = "/api/log/gzip/receive";
        object lockObj = new object();
        static object instanceLock = new object();
        private static PostClient instance;

        /// <summary>
        /// 是否是重发
        /// </summary>
        public enum MsgKind
        {
            /// <summary>
            /// 重试发送
            /// </summary>
            ReSend,
            /// <summary>
            /// 首次发送
            /// </summary>
            FirstSend,
            /// <summary>
            /// 仅仅发送成功登陆信息
            /// </summary>
            Health
        }

        /// <summary>
        /// Maps a heartbeat's EventParam.UUID to the outcome of its last delivery, true for
        /// delivered and false for failed.
        /// </summary>
        public ConcurrentDictionary<string, bool> SucHeart = new ConcurrentDictionary<string, bool>();

        public static PostClient Instance
        {
            get
            {
                lock (instanceLock)
                {
                    if (instance == null)
                    {
                        instance = new PostClient();
                    }
                }

                return instance;
            }
        }
        /// <summary>
        /// How a record is written to and read back from the local store: the payload under "ep"
        /// keeps its type, and the Param pairs, which the wire format merges in rather than writes,
        /// are kept, so a record read back sends like a new one.
        /// </summary>
        internal static readonly JsonSerializerSettings StoreSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            ContractResolver = new StoreContractResolver()
        };

        class StoreContractResolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                if (property.PropertyName == "Param")
                {
                    property.Ignored = false;
                    property.Writable = true;
                }
                return property;
            }
        }

        /// <summary>
        /// The event starts signaled, so the worker's first wait returns at once.
        /// </summary>
        AutoResetEvent autoReset = new AutoResetEvent(true);
        Queue<Tuple<MsgKind, BelviLixAnalysisParamModel,string>> objMsg = new Queue<Tuple<MsgKind, BelviLixAnalysisParamModel, string>>();
        /// <summary>
        /// Every new PostClient starts its own worker thread and queue. Being a background thread,
        /// it does not keep the process alive on exit.
        /// </summary>
        public PostClient()
        {
            postThread = new Thread(PostJsonString);
            postThread.IsBackground = true;
            postThread.Name = "PostThread";
            postThread.Start();
        }
        private void PostJsonString()
        {
            while (true)
            {
                BelviLixAnalysisParamModel tobeSend = null;
                MsgKind msgKind = MsgKind.FirstSend;
                string dbFolder = string.Empty;
                lock (lockObj)
                {
                    if (objMsg.Count > 0)
                    {
                        var tup = objMsg.Dequeue();
                        tobeSend = tup.Item2;
                        msgKind = tup.Item1;
                        dbFolder = tup.Item3;
                    }
                }

                if (tobeSend != null)
                {
                    // Each record gets its own task, so several deliveries can be in flight at
                    // once and can finish out of order.
                    Task.Run(() =>
                    {
                        bool postResult = true;
                        for (int i = 0; i < 3; i++)
                        {
                            // The delays before the three attempts are 0, 60 and 120 seconds, so a
                            // record that keeps failing settles after about three minutes plus
                            // request timeouts.
                            Task.Delay(i * 60000).Wait();
                            postResult = Send(tobeSend);
                            if (postResult)
                            {
                                break;
                            }
                        }

                        if (postResult && msgKind == MsgKind.ReSend)
                        {
                            // The stored entry is identified by the record's serialized JSON text.
                            DBHelper.DeleteUploadFailString(JsonConvert.SerializeObject(tobeSend, StoreSettings), dbFolder);
                        }

                        if (msgKind == MsgKind.Health)
                        {
                            SucHeart.AddOrUpdate(tobeSend.EventParam.UUID, postResult, (v, z) => postResult);
                        }
                        if (!postResult && msgKind == MsgKind.FirstSend)
                        {
                            //要把发送不成功的信息保存起来
                            DBHelper.SetUploadFailString(JsonConvert.SerializeObject(tobeSend, StoreSettings), dbFolder);
                        }
                    });
                }
                else
                {
                    autoReset.WaitOne();
                }
            }
        }
        private bool Send(BelviLixAnalysisParamModel msg)
        {
            bool result = false;
            // This sets Type on the caller's record itself, before serialization.
            msg.UserInfo.Type = "b";
            try
            {
                JObject obj = JObject.FromObject(msg);
                #region 特殊校验
                if (msg.EventParam != null)
                {
                    var eventParam = msg.EventParam as CustomEventParamModel;
                    if (eventParam != null)
                    {
                        if (eventParam.Param != null)
                        {
                            // The custom pairs are added into the object serialized under "ep". If
                            // a key already exists there, JObject.Add throws, and the catch turns
                            // that into a failed send.
                            var pJs = obj["ep"] as JObject;
                            foreach (var paramPair in eventParam.Param)
                            {
                                pJs.Add(paramPair.Key, JToken.FromObject(paramPair.Value));
                            }
                        }
                    }
                }

                if (msg.UserInfo.Param.Count > 0)
                {
                    var pJs = obj["u"] as JObject;
                    foreach (var userInfo in msg.UserInfo.Param)
                    {
                        pJs.Add(userInfo.Key, JToken.FromObject(userInfo.Value));
                    }
                }
                #endregion

                var jString = obj.ToString();
                if (OutPutWindow.IsDebugModel)
                {
                    OutPutWindow.AddDebugInfo(DateTime.Now.ToString("HH:mm:ss.fff")  + $" -- 发送消息 名称:{msg.EventName} Json" + jString);
                }

                var client = new RestClient(url);
                client.Timeout = 20000;
                client.ThrowOnAnyError = false;
                var request = new RestRequest(api);
                // The gzip bytes are sent as a multipart file part named "body" with an empty file
                // name.
                request.AddFileBytes("body", GZipCompressString(jString), "", "multipart/form-data");
                var postResult = client.Execute<object>(request, Method.POST);
                // Success requires a completed request, HTTP 200, IsSuccessful and no error
                // message. Anything else is reported through InvokeException and counts as a
                // failure.
                if (postResult.ResponseStatus != ResponseStatus.Completed || postResult.StatusCode != HttpStatusCode.OK || !postResult.IsSuccessful || !string.IsNullOrEmpty(postResult.ErrorMessage))
                {
                    BelviLixAnalysisManager.InvokeException("Response Message " + postResult.ErrorMessage);
                }
                else
                {
                    result = true;
                }
            }
            catch (Exception ex)
            {
                BelviLixAnalysisManager.InvokeException(ex);
                return false;
            }

            return result;
        }

        public static byte[] GZipCompressString(string rawString)
        {
            // Empty or null text returns null instead of a compressed empty payload.
            if (string.IsNullOrEmpty(rawString) || rawString.Length == 0)
            {
                return null;
            }
            else
            {
                return Compress(Encoding.UTF8.GetBytes(rawString));
            }
        }
        public static byte[] Compress(byte[] rawData)
        {
            var compressedStream = new MemoryStream();
            // leaveOpen is true so the MemoryStream can still be read after Close. Closing the
            // GZipStream is what flushes the final compressed block and trailer.
            var zipStream = new GZipStream(compressedStream, CompressionMode.Compress, true);
            zipStream.Write(rawData, 0, rawData.Length);
            zipStream.Close();
            return compressedStream.ToArray();
        }
        Thread postThread;
        /// <summary>
        /// Queues a record as FirstSend, or as the kind given (ReSend for records read back from the
        /// store); a record whose event name is exactly "Health" goes in as Health.
        /// </summary>
        public void Post(BelviLixAnalysisParamModel obj,string dbFolder, MsgKind msgKind = MsgKind.FirstSend)
        {
            lock (lockObj)
            {
                if (obj.EventName == "Health")
                {
                    msgKind = MsgKind.Health;
                }
                objMsg.Enqueue(new Tuple<MsgKind, BelviLixAnalysisParamModel, string>(msgKind, obj, dbFolder));
                autoReset.Set();
            }
        }
    }
}
