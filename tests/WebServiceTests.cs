using System.Net;
using System.Threading;
using ObneTro.Lib.Service.WebService;
using ObneTro.Lib.Utility;
using ObneTro.Lib.Utility.Crypt;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The app's WebService sends to the backend replacement while the engine's frame loop runs, and its callback
    /// comes back on the main (test) thread with status, body and headers.
    /// </summary>
    [Collection("App")]
    public class WebServiceTests : IClassFixture<BackendFixture>
    {
        readonly string url;

        public WebServiceTests(BackendFixture backend) { url = backend.Server.BaseUrl + "/cluster?appId=com.example.moodapp"; }

        (HttpStatusCode code, string body, WebHeaderCollection header) Get(string key)
        {
            PlayerLoop.Reset();
            int mainThread = Thread.CurrentThread.ManagedThreadId, callbackThread = -1;
            (HttpStatusCode, string, WebHeaderCollection)? result = null;
            WebService.Instance.Start(url, RestRequest.GET, "application/json", key, "", null, null, (id, code, body, header) =>
            {
                callbackThread = Thread.CurrentThread.ManagedThreadId;
                result = (code, body, header);
            }, 7);
            for (int frame = 0; result == null && frame < 1000; frame++)
            {
                PlayerLoop.Step(0.01f);
                Thread.Sleep(10);
            }
            Assert.True(result.HasValue, "no callback");
            Assert.Equal(mainThread, callbackThread);
            return result.Value;
        }

        [Fact]
        public void GroupKeyGetsItsThemes()
        {
            // The key as SKBackendAPI.GetKey computes it for the group token NBTK11OK.
            var answer = Get(Crypt.Sha256("YOUR_KEY_SALT" + "NBTK11OK" + (Util.GetUnixTime() / 10000)));

            Assert.Equal(HttpStatusCode.OK, answer.code);
            Assert.Contains("buergerforumNord", answer.body);
            Assert.DoesNotContain("mensaElbtal", answer.body);
            Assert.False(string.IsNullOrEmpty(answer.header["ETag"]));
        }

        [Fact]
        public void WrongKeyIsRefused()
        {
            var answer = Get("not-a-key");

            Assert.Equal(HttpStatusCode.Forbidden, answer.code);
            Assert.Null(answer.body);
        }
    }
}
