using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Bridezo.Google;
using Bridezo.Google.Reader;

// What the app does after sign-in: usage BASE_ADDRESS EMAIL PASSWORD [LANGUAGE]
if (args.Length < 3)
{
    Console.Error.WriteLine("usage: ReaderExample BASE_ADDRESS EMAIL PASSWORD [LANGUAGE]");
    return 2;
}
GoogleSession.BaseAddress = args[0];

// Sign in as LoginControl does, and keep the Auth where GoogleService finds it.
string answer = null;
using (ManualResetEvent signedIn = new ManualResetEvent(false))
{
    ClientLogin.PostRequest("reader", args[1], args[2], "ReaderExample", response => { answer = response; signedIn.Set(); });
    signedIn.WaitOne();
}
if (answer.StartsWith("ErrorMessage:"))
{
    Console.Error.WriteLine(answer.Substring(13));
    return 1;
}
IsolatedStorageSettings.ApplicationSettings["Auth"] = new Regex("Auth=(?<auth>\\S+)").Match(answer).Result("${auth}");

using ReaderService reader = new ReaderService(args[1]);
// The tags, or the subscriptions when there are none, as WhatsNew falls back.
List<string> tags = reader.GetTags();
if (tags.Count == 0)
{
    foreach (Subscription subscription in reader.GetSubscriptions())
        Print(subscription.Title, reader.GetFeedContent(subscription.Url, new GoogleParameter("n", "5")));
}
foreach (string tag in tags)
    Print(tag, reader.GetTagItems(tag, new GoogleParameter("n", "5")));
string language = args.Length > 3 ? args[3] : "EN";
Print("Recommended (" + language + ")", reader.GetPopTopicItems(language, 5));
return 0;

static void Print(string heading, IEnumerable<ReaderItem> items)
{
    Console.WriteLine(heading);
    foreach (ReaderItem item in items)
        Console.WriteLine("  {0}  [{1}]  {2:yyyy-MM-dd HH:mm}", item.Title, item.Feed.Title, item.PublishDate);
}
