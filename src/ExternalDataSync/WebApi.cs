/*
 * Reports job start and job finished events for a station to an external production system. Both
 * public calls share one private Post, which sends a small JSON body and waits synchronously for
 * the reply. On success Post logs the reply; on any exception it writes to the console log and the
 * MES log instead of throwing.
 */
using MisDataSaveDate.Helper;
using MyLog4Net;
using Newtonsoft.Json;
using System;
using System.Configuration;
using System.Net.Http;
using System.Text;

namespace ExternalDataSync
{
    /// <summary>
    /// 外部生产系统接口
    /// </summary>
    public class WebApi
    {
        /// <summary>
        /// One client shared by every post from this class, whichever job or station it is for.
        /// </summary>
        private static readonly HttpClient httpClient = new HttpClient();

        public static class CALL_Inerface_DataHandle
        {
            /// <summary>
            /// 开工回传
            /// </summary>
            public static void CALL_Inerface_JobStart(string OpName, string EngineID, string OrderForm) { Post("JobStart", OpName, EngineID, OrderForm); }

            /// <summary>
            /// 产量回传
            /// </summary>
            public static void CALL_Inerface_JobFinished(string OpName, string EngineID, string OrderForm) { Post("JobFinished", OpName, EngineID, OrderForm); }

            /// <summary>
            /// POST JSON到JobApiUrl+接口名，失败写日志不抛出
            /// </summary>
            private static void Post(string job, string OpName, string EngineID, string OrderForm)
            {
                try
                {
                    // The anonymous object serializes to {"OpName":…,"EngineID":…,"OrderForm":…},
                    // with property names taken from the parameter names.
                    string body = JsonConvert.SerializeObject(new { OpName, EngineID, OrderForm });
                    // No separator is inserted, so the configured JobApiUrl must end exactly where
                    // the job name ("JobStart" or "JobFinished") begins; the calling thread blocks
                    // until the reply arrives.
                    HttpResponseMessage response = httpClient.PostAsync(ConfigurationManager.AppSettings["JobApiUrl"] + job, new StringContent(body, Encoding.UTF8, "application/json")).GetAwaiter().GetResult();
                    // A non-success status throws here, so it ends up in the catch block and is
                    // logged as a failure rather than as Info.
                    response.EnsureSuccessStatusCode();
                    MyLogHelper.Info(job, body + " → " + response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
                }
                catch (Exception ex)
                {
                    // Every failure stops here: the caller never sees an exception, only the
                    // console error and the saved MES log entry.
                    string logContent = "【" + OpName + "】" + EngineID + " " + OrderForm + " 调用接口失败：" + ex.Message;
                    MyLogHelper.Error(job, logContent);
                    ApiLogHelper.SaveMesLog(OpName, job + " " + logContent, MesLogType.ServerError);
                }
            }
        }
    }
}
