/*
 * Sends HTTP requests without blocking the Unity main loop and hands each result to a callback
 * from a coroutine. A WebServiceRequest is built first, and its constructor writes any body.
 * GetResponse then starts the asynchronous fetch. RespCallback runs off the main thread, fills in
 * the request's status, body, headers and error, and sets isResponseCompleted last. The coroutine
 * polls that flag once per frame, so every path through RespCallback must set it or the coroutine
 * waits forever. TimeoutCallback aborts a fetch that has not answered within TIMEOUT seconds, and
 * that fetch then ends through RespCallback's error path.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Security;
using System.Text;
using System.Threading;
using ObneTro.Lib.Unity.Log;
using ObneTro.Lib.Unity.Threading;

namespace ObneTro.Lib.Service.WebService
{
    public class WebService
    {

        #region Singleton field
        //---------Singelton----------//
        private static WebService instance;
        /// <summary>
        /// Kept so the next SetServerCertificateValidationCallback call can detach it from the
        /// process-wide ServicePointManager hook.
        /// </summary>
        private RemoteCertificateValidationCallback certificateCallback;
        /// <summary>
        /// In seconds; GetResponse multiplies by 1000, so the wait is 25000 ms from the moment the
        /// fetch starts.
        /// </summary>
        private const int TIMEOUT = 25;
        #endregion

        #region singleton constructor
        // Mark the constructor protected, so it can't be instanced.
        protected WebService()
        {

        }
        #endregion

        #region singleton properties
        /// <summary>
        /// Checks and returns the object instance.
        /// </summary>
        public static WebService Instance
        {
            get
            {

                // Created on first access; later reads return the same object.
                if (instance == null)
                {
                    instance = new WebService();
                    Logging.Log("WebService: Instanced successful.");
                }

                return instance;
            }

        }
        #endregion

        //---------Singelton----------//

        public void SetServerCertificateValidationCallback(RemoteCertificateValidationCallback callback)
        {
            try
            {
                // The previous delegate is removed first so that only one callback from this class
                // stays attached, because ServicePointManager's handler is shared by every request
                // in the process.
                if (certificateCallback != null)
                {
                    ServicePointManager.ServerCertificateValidationCallback -= certificateCallback;
                }
            }
            catch (Exception e)
            {
                Logging.LogError("WebService: Delete old cert callback failed.");
                Logging.LogException(e);
            }

            Logging.Log("WebService: Set certificate callback.");
            ServicePointManager.ServerCertificateValidationCallback += callback;
            certificateCallback = callback;
        }

        /// <summary>
        /// Passes an empty nextStep, so nothing runs after the callback.
        /// </summary>
        public void Start(String url, RestRequest method, String contentType, String userName = null, String pw = null,
                                    WebHeaderCollection header = null, String data = null,
                                    Action<Int32, HttpStatusCode, String, WebHeaderCollection> callback = null, int id = -1)
        {

            //Start Coroutine, so the callback arrives on the main thread.
            StartCourotineHelper.Instance.StartCoroutine(StartRequest(() => { }, url, method, contentType, userName, pw, header, data, callback, id));
        }

        /// <summary>
        /// Can be yielded from another coroutine to chain requests: nextStep runs after the
        /// callback, so the next request starts only once this one has been answered. nextStep must
        /// not be null, because it is called without a check.
        /// </summary>
        public IEnumerator StartRequest(Action nextStep, String url, RestRequest method, String contentType, String userName = null, String pw = null,
                                    WebHeaderCollection header = null, String data = null,
                                    Action<Int32, HttpStatusCode, String, WebHeaderCollection> callback = null, int id = -1)
        {

            // The constructor writes any body synchronously, so a failed upload reaches this point
            // as an already completed request with status ServiceUnavailable.
            WebServiceRequest request = new WebServiceRequest(url, method, contentType, userName, pw, header, data, callback, id);

            yield return GetResponse(request);
            // The callback always comes in a later frame than the request, even when the answer is already in.
            yield return null;
            // A 404 reply gives (id, NotFound, null, null), because the error path sets neither
            // responseData nor header; the error text is only in request.errorMessage.
            callback?.Invoke(id, request.statusCode, request.responseData, request.header);

            nextStep();

        }

        public IEnumerator GetResponse(WebServiceRequest request)
        {
            // This is set when the constructor's body write failed, and then no fetch is started.
            if (request.isResponseCompleted)
            {
                yield break;
            }

            IAsyncResult asyncResult = request.webRequest.BeginGetResponse(new AsyncCallback(RespCallback), request);
            // Registers a one-shot wait on the thread pool. If the handle is not signalled within
            // 25000 ms, TimeoutCallback runs with timedOut true; if the fetch finishes first, it
            // runs with false.
            ThreadPool.RegisterWaitForSingleObject(asyncResult.AsyncWaitHandle, new WaitOrTimerCallback(TimeoutCallback), request, TIMEOUT * 1000, true);
            // The async result completes before RespCallback has filled the request, so wait for that.
            while (!request.isResponseCompleted)
            {
                yield return null;
            }
        }



        /// <summary>
        /// Runs on a pool thread when the fetch ends, including after Abort. Every branch assigns
        /// the result fields before isResponseCompleted, the flag the coroutine polls.
        /// </summary>
        private void RespCallback(IAsyncResult asyncResult)
        {


            try
            {
                WebServiceRequest state = (WebServiceRequest)asyncResult.AsyncState;


                try
                {
                    using (HttpWebResponse response = (HttpWebResponse)state.webRequest.EndGetResponse(asyncResult))
                    {
                        using (var stream = response.GetResponseStream())
                        {

                            if (stream != null)
                            {
                                using (var streamReader = new System.IO.StreamReader(stream))
                                {
                                    // StreamReader's default UTF-8 decoding turns the body into
                                    // text; responseData stays null when the response has no
                                    // stream.
                                    state.responseData = streamReader.ReadToEnd();
                                }

                            }
                        }
                        state.webResponse = response;
                        state.header = response.Headers;
                        state.statusCode = response.StatusCode;
                        state.isResponseCompleted = true;

                    }
                }
                catch (WebException webEx)
                {

                    // A 404 reply raises ProtocolError and keeps NotFound. A DNS failure, a
                    // refused connection or an abort from TimeoutCallback carries no HTTP status
                    // and becomes ServiceUnavailable (503).
                    HttpStatusCode code = HttpStatusCode.Unused;

                    if (webEx.Status == WebExceptionStatus.ProtocolError)
                    {
                        code = (webEx.Response as HttpWebResponse).StatusCode;
                    }
                    else
                    {
                        code = HttpStatusCode.ServiceUnavailable;
                    }


                    state.webResponse = webEx.Response;
                    // The error answer holds the connection until it is closed.
                    webEx.Response?.Close();
                    state.statusCode = code;
                    state.errorMessage = webEx.Message;
                    state.isResponseCompleted = true;

                }
            }
            catch (WebException webEx)
            {
                HttpWebResponse response = webEx.Response as HttpWebResponse;

                WebServiceRequest state = (WebServiceRequest)asyncResult.AsyncState;
                state.webResponse = response;
                state.statusCode = response.StatusCode;
                state.errorMessage = webEx.Message;
                state.isResponseCompleted = true;

            }

            catch (Exception ex)
            {
                // Any other failure, such as a bad cast of AsyncState, is reported as 503 so the
                // waiting coroutine still finishes.
                Logging.LogException(ex);

                WebServiceRequest state = (WebServiceRequest)asyncResult.AsyncState;

                state.statusCode = HttpStatusCode.ServiceUnavailable;
                state.errorMessage = ex.Message;
                state.isResponseCompleted = true;

                Logging.LogException(ex);
            }
        }

        /// <summary>
        /// timedOut is false when the fetch finished before 25000 ms, and then nothing is done.
        /// </summary>
        private void TimeoutCallback(object state, bool timedOut)
        {
            if (timedOut)
            {
                Logging.LogWarning("WebServiceRequest: Timeout!");

                WebServiceRequest request = (WebServiceRequest)state;
                Logging.LogWarning(String.Format("WebServiceRequest: TimeOut Details: with url {0} ", request.webRequest.RequestUri));
                if (request != null)
                {
                    // Abort makes the pending EndGetResponse throw, so RespCallback records
                    // ServiceUnavailable and completes the request.
                    request.webRequest.Abort();
                }

            }
        }



    }


    /// <summary>
    /// Holds the inputs of one call and, once isResponseCompleted is true, its outcome. It is
    /// shared between the coroutine and the pool thread that runs RespCallback.
    /// </summary>
    public class WebServiceRequest
    {
        public String url;
        public RestRequest method;
        public String contentType;
        public String userName;
        public String password;
        public String data;
        public Action<Int32, HttpStatusCode, String, WebHeaderCollection> callback;
        public int id;

        public WebHeaderCollection header;

        /// <summary>
        /// Created in the constructor from the given url, method and headers; GetResponse uses this
        /// instance and does not build another.
        /// </summary>
        public WebRequest webRequest;
        public WebResponse webResponse;

        public String errorMessage;
        /// <summary>
        /// Stays at its default value of 0 until a response or an error sets it.
        /// </summary>
        public HttpStatusCode statusCode;

        public String responseData;
        public bool isResponseCompleted;


        public WebServiceRequest(String url, RestRequest method, String contentType, String userName, String password,
                                    WebHeaderCollection header, String data,
                                    Action<Int32, HttpStatusCode, String, WebHeaderCollection> callback, int id)
        {
            this.url = url;
            this.method = method;
            this.contentType = contentType;
            this.userName = userName;
            this.password = password;
            this.data = data;
            this.callback = callback;
            this.id = id;

            this.header = header;

            webRequest = WebRequest.Create(url);
            // The RestRequest member name is sent verbatim as the HTTP method.
            webRequest.Method = method.ToString();
            webRequest.ContentType = contentType;
            if (!string.IsNullOrEmpty(userName))
            {
                // Basic auth encodes "user:password" as UTF-8, then Base64. For example, user "a"
                // and password "b" give "Basic YTpi"; a null password yields "a:".
                webRequest.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + password));
            }
            if (header != null)
            {
                // Caller headers are merged in after the Authorization header has been set.
                webRequest.Headers.Add(header);
            }
            webResponse = null;

            errorMessage = null;

            isResponseCompleted = false;

            // The body is sent here, on the calling thread, before BeginGetResponse; with no data
            // the request goes out without a body.
            if (data != null)
            {
                try
                {
                    byte[] body = Encoding.UTF8.GetBytes(data);
                    using (var stream = webRequest.GetRequestStream())
                    {
                        stream.Write(body, 0, body.Length);
                    }
                }
                catch (WebException webEx)
                {
                    // Without a connection the request is answered at once, as RespCallback does.
                    statusCode = HttpStatusCode.ServiceUnavailable;
                    errorMessage = webEx.Message;
                    isResponseCompleted = true;
                }
            }
        }
    }


}
