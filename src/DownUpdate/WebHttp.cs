/*
 * Wraps HttpWebRequest for blocking GET and POST calls that return a string, a parsed LitJson
 * document, or a success flag, and offers two asynchronous GET variants that run the blocking call
 * on a delegate's BeginInvoke. Each blocking method catches its own exceptions, logs them through
 * GLog and returns a neutral value (empty string, null or false), so callers check results instead
 * of catching. The JSON path goes AsynHttpGet or AsynHttpGetWin, then HttpGet, then HttpGetString.
 * The static constructor adds a certificate validation handler before any member is used.
 */
using System;
using System.Net;
using System.Text;
using System.IO;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Runtime.Remoting.Messaging;
using UnityEngine;
using Assets.Plugins.Scripts.Comlib;
using LitJson;


namespace Assets.Plugins.Scripts.DownUpdate
{
    public class WebHttp
    {
        /// <summary>
        /// Runs HttpGet on a thread-pool thread via BeginInvoke, so fun and errFun run on that
        /// background thread, not on the caller's thread; errFun runs when HttpGet returns null.
        /// </summary>
        static public void AsynHttpGet(string url, Action<JsonData> fun, Action errFun = null)
        {
            Action td = () => {
                JsonData json = HttpGet(url);
                if (null != json)
                {
                    fun(json);
                }
                else
                {
                    if (null != errFun)
                    {
                        errFun();
                    }
                }
            };
            td.BeginInvoke(null, null);
        }

        /// <summary>
        ///  异步http get 请求url
        /// </summary>
        static public void AsynHttpGetWin(string url, Action<JsonData> fun, Action errFun = null)
        {
            // Same outcome as AsynHttpGet, but the result comes back through an AsyncCallback that
            // recovers the delegate from the AsyncResult and calls EndInvoke to read the returned
            // JsonData.
            Func<JsonData> td = () =>
            {
                return HttpGet(url);
            };
            AsyncCallback asynCallBack = (asyncResult)=> {
            if (asyncResult != null)
            {
                // The IAsyncResult passed to a delegate's completion callback is an AsyncResult,
                // whose AsyncDelegate is the Func that was started, here td.
                AsyncResult aRes = (AsyncResult)asyncResult;
                Func<JsonData> res = aRes.AsyncDelegate as Func<JsonData>;
                if (null != res)
                {
                    JsonData json = res.EndInvoke(asyncResult);
                    if (null != json)
                    {
                        fun(json);
                    }
                    else
                    {
                        if (null != errFun)
                        {
                            errFun();
                        }
                    }
                }
            }
            else
            {
                if (null != errFun)
                {
                    errFun();
                }
            }
        };
            td.BeginInvoke(asynCallBack, null);
        }

        /// <summary>
        /// Returns null both for an empty body and for text LitJson cannot parse, so a transport
        /// failure (which HttpGetString turns into an empty string) and a bad payload look the same
        /// to callers.
        /// </summary>
        static public JsonData HttpGet(string url)
        {
            try
            {
                string res = HttpGetString(url);
                // The URL and the whole response body go to the info log on every call.
                GLog.Info("--->http getUrl:\n" + url + "\n result:\n" + res);
                if (string.IsNullOrEmpty(res))
                {
                    return null;
                }
                return JsonMapper.ToObject(res);
            }
            catch (Exception ex)
            {
                GLog.Warning("http get json error:" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Blocks for up to the 10000 ms timeout, reads the body in 4096-byte chunks into memory
        /// and decodes it as UTF-8. Any exception returns an empty string, including the
        /// WebException that GetResponse throws for error status codes, so an empty body and a
        /// failed request cannot be told apart.
        /// </summary>
        static public string HttpGetString(string url)
        {
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.Method = "GET";
                req.KeepAlive = false;
                req.Timeout = 10000;
                MemoryStream res = new MemoryStream();
                using (HttpWebResponse rsp = (HttpWebResponse)req.GetResponse())
                {
                    Stream stream = rsp.GetResponseStream();
                    byte[] bytes = new byte[4096];
                    int count;
                    while (stream != null && (count = stream.Read(bytes, 0, bytes.Length)) != 0)
                        res.Write(bytes, 0, count);
                    rsp.Close();
                }
                req.Abort();
                byte[] rspBytes = res.ToArray();
                res.Dispose();
                return Encoding.UTF8.GetString(rspBytes);
            }
            catch (Exception ex)
            {
                GLog.Warning("http get error:" + ex.Message + "\n url:" + url);
                return string.Empty;
            }
        }

        /// <summary>
        /// use http POST to send param to the specific url
        /// </summary>
        static public bool HttpPost(string url, string param, bool isJson = true)
        {
            // Starts true and stays true only if the whole send and receive finishes with status
            // 200; any exception, including a null param or an error status, sets it to false.
            bool rt = true;
            try
            {
                HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(url);
                req.Method = "POST";
                req.Timeout = 10000;
                if (isJson)
                { //如果是发送Json数据则这样设置  
                    req.ContentType = "application/json; charset=UTF-8";

                }
                else
                { //普通表单方式发送  
                    req.ContentType = "application/x-www-form-urlencoded";
                }
                byte[] b = Encoding.UTF8.GetBytes(param);
                // ContentLength must be the byte count, not the character count: "é" is one char
                // but two UTF-8 bytes, so b.Length is 2.
                req.ContentLength = b.Length;
                Stream sendReq = req.GetRequestStream();
                sendReq.Write(b, 0, b.Length);
                sendReq.Close();
                HttpWebResponse rsp = req.GetResponse() as HttpWebResponse;
                // Only 200 counts as success; other 2xx codes such as 201 still return false.
                if (rsp.StatusCode != HttpStatusCode.OK)
                {
                    rt = false;
                }
                rsp.Close();
                req.Abort();
            }
            catch (Exception ex)
            {
                GLog.Warning(ex.Message + ex.StackTrace);
                rt = false;
            }
            return rt;
        }

        /// <summary>
        /// Same request setup as HttpPost, but returns the UTF-8 response body, or an empty string
        /// on any exception, so a failure and an empty reply look the same.
        /// </summary>
        static public string HttpPostReturn(string url, string param, bool isJson = true)
        {
            string returnStr = string.Empty;
            try
            {
                HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(url);
                req.Method = "POST";
                req.Timeout = 10000;
                if (isJson)
                { //如果是发送Json数据则这样设置  
                    req.ContentType = "application/json; charset=UTF-8";

                }
                else
                { //普通表单方式发送  
                    req.ContentType = "application/x-www-form-urlencoded";
                }
                byte[] b = Encoding.UTF8.GetBytes(param);
                req.ContentLength = b.Length;
                Stream sendReq = req.GetRequestStream();
                sendReq.Write(b, 0, b.Length);
                sendReq.Close();

                MemoryStream res = new MemoryStream();
                using (HttpWebResponse rsp = (HttpWebResponse)req.GetResponse())
                {
                    Stream stream = rsp.GetResponseStream();
                    byte[] bytes = new byte[4096];
                    int count;
                    while (stream != null && (count = stream.Read(bytes, 0, bytes.Length)) != 0)
                        res.Write(bytes, 0, count);
                    rsp.Close();
                }
                req.Abort();
                returnStr = Encoding.UTF8.GetString(res.ToArray());
                res.Dispose();
            }
            catch (Exception ex)
            {
                GLog.Warning(ex.Message + ex.StackTrace);
            }
            return returnStr;
        }

        static WebHttp()
        {
            // The handler accepts a server certificate only when SslPolicyErrors is None, and it
            // is attached once, when the class is first used.
            ServicePointManager.ServerCertificateValidationCallback += (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
        }
    }
}
