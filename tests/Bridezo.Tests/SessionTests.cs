/*
 * Tests sign-in, picture download and CWebHelper against the server started by the shared
 * ServerFixture. ClientLogin and CWebHelper report through callbacks, so each test passes in a
 * TaskCompletionSource and waits on its task with a timeout, which makes a missing answer fail the
 * test instead of hanging it. One test changes the static GoogleSession.BaseAddress and restores
 * it in a finally block, which works because parallel test runs are off for the assembly.
 */
using System;
using System.IO;
using System.Net;
using System.ServiceModel.Syndication;
using System.Threading.Tasks;
using Bridezo.Google;
using WP7Client.DataParse;
using Xunit;

namespace Bridezo.Tests
{
    /// <summary>
    /// Sign-in, picture download and CWebHelper against the stand-in.
    /// </summary>
    public class SessionTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture fixture;

        public SessionTests(ServerFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void ClientLoginAnswersAuthOrErrorMessage()
        {
            // The right password yields an answer with an Auth line, and a wrong one yields the
            // fixed error text.
            Assert.Contains("\nAuth=", ServerFixture.SignIn(ServerFixture.Email, ServerFixture.Password));
            Assert.Equal("ErrorMessage:Incorrect username or password.", ServerFixture.SignIn(ServerFixture.Email, "wrong-password"));
        }

        [Fact]
        public void ClientLoginReportsAnUnreachableServiceAsFailedLogin()
        {
            string saved = GoogleSession.BaseAddress;
            // This sends sign-in to a newly chosen free port, where the fixture's server is not
            // listening.
            GoogleSession.BaseAddress = "http://127.0.0.1:" + ReaderServer.ReaderServer.FreePort();
            try
            {
                string answer = ServerFixture.SignIn(ServerFixture.Email, ServerFixture.Password);
                Assert.StartsWith("ErrorMessage:", answer);
                // An unreachable service still gives an answer starting with ErrorMessage:, but
                // with text other than the wrong-password message.
                Assert.NotEqual("ErrorMessage:Incorrect username or password.", answer);
            }
            finally
            {
                // Restoring the address in finally keeps later tests pointed at the server even
                // when an assertion above fails.
                GoogleSession.BaseAddress = saved;
            }
        }

        [Fact]
        public void PictureComesWholeWithItsLength()
        {
            byte[] file = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "data", "files", "a.png"));
            // The session gets its Auth from SaveAuth, so the request carries a valid token.
            using (Stream picture = new GoogleSession(fixture.SaveAuth()).GetPicResponseStream(fixture.Server.BaseAddress + "/files/a.png"))
            {
                // Length is read before any copying, so the returned stream must report its full
                // size up front.
                Assert.Equal(file.Length, picture.Length);
                MemoryStream copy = new MemoryStream();
                picture.CopyTo(copy);
                Assert.Equal(file, copy.ToArray());
            }
        }

        [Fact]
        public void UnknownTokenEndsInWebException()
        {
            // An unknown token leads to a 401, which surfaces as a WebException whose Response
            // still carries the status code.
            WebException e = Assert.Throws<WebException>(() => new GoogleSession("unknown").GetPicResponseStream(fixture.Server.BaseAddress + "/reader/api/0/tag/list"));
            Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)e.Response).StatusCode);
        }

        [Fact]
        public void CWebHelperPostsAndGets()
        {
            TaskCompletionSource<string> posted = new TaskCompletionSource<string>();
            CWebHelper post = new CWebHelper(fixture.Server.BaseAddress + "/accounts/ClientLogin", response =>
            {
                // The Auth is on the third line of the answer, and Substring(5) strips its
                // five-character Auth= prefix.
                string auth = response.Split('\n')[2].Substring(5);
                posted.SetResult(auth);
                return auth;
            });
            post.SetPostMethod();
            // The body is form-encoded, so %40 stands for the @ in the address.
            post.SendData = "accountType=GOOGLE&Email=reader%40example.com&Passwd=secret4&service=reader&source=tests";
            post.DoHttpWebRequest();
            Assert.True(posted.Task.Wait(TimeSpan.FromSeconds(30)));
            // The callback's return value is stored right after it returns.
            SpinWaitFor(() => post.GetGoogleReaderAuth() != null);
            Assert.Equal(posted.Task.Result, post.GetGoogleReaderAuth());

            TaskCompletionSource<SyndicationFeed> got = new TaskCompletionSource<SyndicationFeed>();
            CWebHelper get = new CWebHelper(fixture.Server.BaseAddress + "/reader/atom/user/-/label/News", got.SetResult);
            // The GET reuses the Auth that the POST helper stored from its callback's return
            // value.
            get.SetGoogleReaderAuth(post.GetGoogleReaderAuth());
            get.DoHttpWebRequest();
            Assert.True(got.Task.Wait(TimeSpan.FromSeconds(30)));
            // The label feed arrives as a parsed SyndicationFeed, with its items newest first.
            Assert.Equal(new[] { "n3", "n2", "n1" }, System.Linq.Enumerable.Select(got.Task.Result.Items, i => i.Id));
        }

        [Fact]
        public void CWebHelperHandsEachPostItsOwnAnswerAndAFailedGetNull()
        {
            TaskCompletionSource<string> signedIn = new TaskCompletionSource<string>();
            TaskCompletionSource<string> refused = new TaskCompletionSource<string>();
            // Two helpers with separate callbacks post to the same address, so a mix-up of answers
            // would show in the results.
            CWebHelper good = new CWebHelper(fixture.Server.BaseAddress + "/accounts/ClientLogin", response => { signedIn.SetResult(response); return null; });
            CWebHelper bad = new CWebHelper(fixture.Server.BaseAddress + "/accounts/ClientLogin", response => { refused.SetResult(response); return null; });
            good.SetPostMethod();
            bad.SetPostMethod();
            good.SendData = "Email=reader%40example.com&Passwd=secret4";
            bad.SendData = "Email=reader%40example.com&Passwd=wrong-password";
            good.DoHttpWebRequest();
            // Both requests start before either wait, so they can be in flight together.
            bad.DoHttpWebRequest();
            Assert.True(signedIn.Task.Wait(TimeSpan.FromSeconds(30)) && refused.Task.Wait(TimeSpan.FromSeconds(30)));
            Assert.Contains("\nAuth=", signedIn.Task.Result);
            // CWebHelper passes the raw error body on unchanged, unlike ClientLogin, which turns a
            // refusal into ErrorMessage text.
            Assert.Equal("Error=BadAuthentication\n", refused.Task.Result);

            TaskCompletionSource<SyndicationFeed> got = new TaskCompletionSource<SyndicationFeed>();
            CWebHelper get = new CWebHelper(fixture.Server.BaseAddress + "/reader/atom/user/-/label/News", got.SetResult);
            get.SetGoogleReaderAuth("unknown");
            // A GET with an unknown token does not throw here; the callback receives null instead
            // of a feed.
            get.DoHttpWebRequest();
            Assert.True(got.Task.Wait(TimeSpan.FromSeconds(30)));
            Assert.Null(got.Task.Result);
        }

        private static void SpinWaitFor(Func<bool> condition)
        {
            // SpinUntil polls the condition until it holds or ten seconds pass, and returns false
            // on timeout.
            Assert.True(System.Threading.SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(10)));
        }
    }
}
