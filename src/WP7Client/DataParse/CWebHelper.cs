using System;
using System.IO;
using System.Net;
using System.Text;
using System.Windows;
using System.Xml;
using System.ServiceModel.Syndication;

namespace WP7Client.DataParse
{
    /**
     * HttpWebRequest need to import System.Net, otherwise NOT found.
     * 
     * Windows Phone HTTP Networking API
     * http://developer.nokia.com/Community/Wiki/Windows_Phone_HTTP_Networking_API
     * 
     * 
     * How do you pass additional parameters to the response handler function in C#
     * http://stackoverflow.com/questions/1101546/how-do-you-pass-additional-parameters-to-the-response-handler-function-in-c
     * 
     * 
     *  应该注意的: 
     *  如果需要跨线程传递什么东西, 想想看是不是可以使用UIThread调度的方法, 或者ThreadPool工作线程池?! :)
     *  或使用IAsyncResult接口来绑定线程传递数据. 
     **/

    /// <summary>
    /// Http 客户端数据处理.
    /// </summary>
    public class CWebHelper
    {
        /// <summary>
        /// POST 返回数据回调
        /// </summary>
        public delegate string PostCallback(string response);

        /// <summary>
        /// GET 返回数据回调
        /// </summary>
        public delegate void GetCallback(SyndicationFeed response);        

        /// <summary>
        /// POST回调.
        /// </summary>
        private PostCallback postCallback;

        /// <summary>
        /// Get回调
        /// </summary>
        private GetCallback getCallback;

        /// <summary>
        /// 认证
        /// </summary>
        private string auth;
        

        /// <summary>
        /// URL
        /// </summary>
        private string mUrl = "";
        /// <summary>
        /// sid
        /// </summary>
        private string _sid;
        /// <summary>
        /// cookies
        /// </summary>
        private CookieContainer _cookies;
        /// <summary>
        /// 默认编码
        /// </summary>
        public Encoding encode = Encoding.UTF8;
        /// <summary>
        /// 请求内容
        /// </summary>
        private string _strSendData = "";
        /// <summary>
        /// 请求返回内容
        /// </summary>
        private string  _resData = "";
        /// <summary>
        /// 返回的数据实际地址
        /// </summary>
        private static Uri _resurl = null;
        /// <summary>
        /// Http请求方法
        /// </summary>
        private string strMethod = "GET";

        /// <summary>
        /// GoogleReader认证验证
        /// </summary>
        private string strAuth = "GoogleLogin auth=";


        /// <summary>
        /// 构造一个发送等待回??httpWebRequest
        /// </summary>
        /// <param name="_Url"></param>
        public CWebHelper(string _Url, PostCallback postCallback)
        {
            // The method stays GET until SetPostMethod is called, even with a PostCallback.
            // getCallback stays null, so a GET result is parsed and then dropped.
            mUrl = _Url;
            this.postCallback = postCallback;
        }

        /// <summary>
        /// 构造一个发送等待回??httpWebRequest
        /// </summary>
        /// <param name="_Url"></param>
        public CWebHelper(string _Url, GetCallback getCallback)
        {
            // postCallback stays null, so after a POST the auth field is never assigned.
            mUrl = _Url;
            this.getCallback = getCallback;
        }

        /// <summary>
        /// 指定Post请求方法
        /// </summary>
        public void SetPostMethod()
        {
             strMethod = "POST"; 
        }
        /// <summary>
        /// 指定Get请求方法
        /// </summary>
        public void SetGetMethod()
        {
            strMethod = "GET";
        }

        /// <summary>
        /// 设置一条http请求的头部授权做验证
        /// 针对GoogleReader的Auth授权认证
        /// </summary>
        public void SetGoogleReaderAuth(string auth)
        {
           // This appends to the "GoogleLogin auth=" prefix, so a second call puts two tokens in
           // one header. The header is only sent on GET.
           strAuth += auth;
        }

        public bool ParseOK
        {
            get
            {
                return false;
            }
        }


        /// <summary>
        /// 获取GoogleReader的授权连接
        /// </summary>
        /// <returns></returns>
        public String GetGoogleReaderAuth()
        {
            // Null until a POST response has gone through postCallback. It then holds whatever
            // that callback returned.
            return auth;
        }

        /// <summary>
        /// 设置POST数据包
        /// </summary>
        public string SendData
        {
            // A POST sends whatever was last set when its request stream opens.
            get { return _strSendData; }
            set { _strSendData = value; }

        }	

        public void SetSID( String sid )
        {
            this._sid = sid;
        }

        public void SetCookieContainer( CookieContainer cookies )
        {
            this._cookies = cookies;
        }

        public string ResponseData
        {
            get { return _resData; }
            set { _resData = value; }
        }

        public static Uri resURL {
            // The final URI of the last POST response, after any redirects. Null until one
            // completes.
            get { return _resurl; }
            set { _resurl = value;  }
        }

        public void DoHttpWebRequest()
        {
            // The async callbacks below run on a background thread, not the UI thread.
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(mUrl);
            httpWebRequest.Method = strMethod;      //设置Http请求方法: GET, POST
            
            // This is an exact, case-sensitive comparison. Only the GET branch carries the
            // Authorization header.
            if (strMethod == "POST")
            {
                //POST异步回调
                httpWebRequest.BeginGetRequestStream(new AsyncCallback(PostRequestSendCallback), httpWebRequest);
            }
            else
            {
                //Get添加授权头
                httpWebRequest.Headers[HttpRequestHeader.Authorization] = strAuth;
                //GET异步回调
                httpWebRequest.BeginGetResponse(new AsyncCallback(GetResponseHandler), httpWebRequest);
               
            }
        }


        private void PostRequestSendCallback(IAsyncResult result)
        {
            //如果是post, 写入请求数据包
            HttpWebRequest httpWebRequest = (HttpWebRequest)result.AsyncState;
            // Content-Length counts bytes in the current encoding, not characters. With UTF-8,
            // "q=中" is 3 characters but 5 bytes.
            byte[] bytes = encode.GetBytes(_strSendData);
            httpWebRequest.ContentType = "application/x-www-form-urlencoded";

            //设置请求数据长度
            httpWebRequest.Headers[HttpRequestHeader.ContentLength] = bytes.Length.ToString();

            //写入请求数据包
            Stream write_stream;
            try
            {
                write_stream = httpWebRequest.EndGetRequestStream(result);
            }
            catch (WebException)
            {
                // No connection: the callback gets null.
                if (postCallback != null)
                {
                    auth = postCallback.Invoke(null);
                }
                return;
            }
            write_stream.Write(bytes, 0, bytes.Length);
            // The body has to be written and closed before the response is requested.
            write_stream.Close();
            

            //开始服务器响应
            httpWebRequest.BeginGetResponse(new AsyncCallback(PostResponseCallback), httpWebRequest);
        }

        private void PostResponseCallback(IAsyncResult result)
        {
            HttpWebRequest httpWebRequest = (HttpWebRequest)result.AsyncState;
            WebResponse response;
            try
            {
                response = httpWebRequest.EndGetResponse(result);
            }
            catch (WebException e)
            {
                // An error status still carries the server's answer (e.g. Error=BadAuthentication),
                // which goes to postCallback like any other; a failed network has none: null.
                response = e.Response;
                if (response == null)
                {
                    if (postCallback != null)
                    {
                        auth = postCallback.Invoke(null);
                    }
                    return;
                }
            }

            using (Stream sm = response.GetResponseStream())
            {
                // This decodes as UTF-8 with BOM detection, whatever the encode field is set to.
                StreamReader reader = new StreamReader(sm);
                _resData = reader.ReadToEnd();
                _resurl = response.ResponseUri;
            }

            response.Close();

            if (postCallback != null)
            {
                // The callback's return value becomes the token returned by GetGoogleReaderAuth.
                auth = postCallback.Invoke(_resData);
            }
            
        }


        private void GetResponseHandler(IAsyncResult asyncResult)
        {
            HttpWebRequest httpWebRequest = (HttpWebRequest)asyncResult.AsyncState;
            // Success codes other than 200 fall through without invoking the callback.
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)httpWebRequest.EndGetResponse(asyncResult);
            }
            catch (WebException)
            {
                // An error status or a failed network: the callback gets null.
                if (getCallback != null)
                {
                    getCallback.Invoke(null);
                }
                return;
            }
            /*
             *  Check response.StatusCode  
             *  (returns Enum HttpStatusCode. Check MSDN article for description : (http://msdn.microsoft.com/en-us/library/system.net.httpstatuscode(v=VS.95).aspx) 
             *  
             *  Get back a stream from HttpWebResponse object 
             *  This stream is made of XML code representing the feed.
             *  
             *  Use XmlReader to read from stream.
             */
            if (response.StatusCode.Equals(HttpStatusCode.OK))
            {
                SyndicationFeed feed;

                /*
                 *  using() will call Close() when block is done.
                 * 
                 *  Use SyndicationFeed's method Load to fill feed up 
                 *  with retrieved, prepared and deserialized data.
                 */
                using (Stream sm = response.GetResponseStream( ))
                {
                    using (XmlReader reader = XmlReader.Create(sm))
                    {
                        // A body that isn't a valid RSS or Atom feed throws here, before
                        // getCallback.
                        feed = SyndicationFeed.Load(reader);
                    }
                }

                response.Close();

                //自定义处理返回值做XML数据解析的接口. 用户自行实现XML数据解析, 此处做XML消息发出Deligate.
                if (getCallback != null)
                {
                    // This still runs on the background thread, so the receiver must marshal any
                    // UI work.
                    getCallback.Invoke(feed);
                }
            }
            else
            {
                response.Close();
            }
        }
    }
}
