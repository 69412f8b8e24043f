using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Threading.Tasks;
using Bridezo.Google;
using Xunit;

// The tests share the one settings store and the service's base address.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Bridezo.Tests
{
    /// <summary>
    /// Starts the Reader stand-in on the sample data and points GoogleSession at it.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        public const string Email = "reader@example.com";
        public const string Password = "secret4";

        public ReaderServer.ReaderServer Server { get; }

        public ServerFixture()
        {
            Server = new ReaderServer.ReaderServer(ReaderServer.ReaderServer.FreePort(), Path.Combine(AppContext.BaseDirectory, "data", "sample.xml"));
            GoogleSession.BaseAddress = Server.BaseAddress;
        }

        /// <summary>
        /// Signs in through ClientLogin and waits for its callback.
        /// </summary>
        public static string SignIn(string email, string password)
        {
            TaskCompletionSource<string> answer = new TaskCompletionSource<string>();
            ClientLogin.PostRequest("reader", email, password, "tests", answer.SetResult);
            Assert.True(answer.Task.Wait(TimeSpan.FromSeconds(30)));
            return answer.Task.Result;
        }

        /// <summary>
        /// Signs in and saves the Auth as LoginControl does.
        /// </summary>
        public string SaveAuth()
        {
            string auth = SignIn(Email, Password).Split('\n')[2].Substring(5);
            IsolatedStorageSettings.ApplicationSettings["Auth"] = auth;
            return auth;
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }
}
