using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AndroidHost;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xunit;

// The app is process-wide (DependencyService, MessagingCenter, Application.Current): no two tests at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JalvoRix.Tests
{
    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }

    // The app started once for all tests, as stubs/AndroidHost starts it, on a fresh app data folder. Tests make page
    // calls and read what the app hands back to the page (the notifyJS scripts), matched by event name, from the
    // start of the last call on.
    public class AppFixture : IDisposable
    {
        /// <summary>
        /// Each line the app hands to the page starts with this text. It is 12 characters, the
        /// offset where the quoted event name begins.
        /// </summary>
        private const string NotifyJs = "js notifyJS(";
        private static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(30);

        private readonly object sync = new object();
        private readonly List<string> lines = new List<string>();
        private readonly List<string> errors = new List<string>();
        private readonly List<KeyValuePair<string, string>> events = new List<KeyValuePair<string, string>>();
        /// <summary>
        /// This is replaced on every printed line. A waiter holds the one current when it last
        /// looked, so the next line of any kind wakes it.
        /// </summary>
        private TaskCompletionSource<bool> printed = NewSignal();
        /// <summary>
        /// Index into events where WaitFor starts looking. Send sets it, and WaitFor reads it again
        /// on every pass.
        /// </summary>
        private int cursor;

        public AppFixture()
        {
            // Each fixture gets its own folder. It is set before the host exists, so whatever the
            // app writes for these tests lands here.
            AppDataRoot = Path.Combine(Path.GetTempPath(), "JalvoRix.Tests." + Guid.NewGuid().ToString("N"));
            FileSystem.AppDataRoot = AppDataRoot;
            Host = new Host();
            // Both handlers are attached before Start, so the first lines and failures are caught
            // too.
            Host.Printed += OnPrinted;
            Host.Failed += e => { lock (sync) { errors.Add(e.ToString()); } };
            Host.Start();
        }

        public Host Host { get; }

        public string AppDataRoot { get; }

        // Every line the host printed (js, page, url, file, link), oldest first.
        public IReadOnlyList<string> Lines
        {
            get { lock (sync) { return lines.ToList(); } }
        }

        // What went wrong while the app handled page calls and host commands.
        public IReadOnlyList<string> Errors
        {
            get { lock (sync) { return errors.ToList(); } }
        }

        // Makes the page call; the task completes when the app is done with it. Later waits look from here on.
        public Task Send(string eventType, string eventName, string data)
        {
            lock (sync)
            {
                // Set before the dispatch, so events the app hands back before Dispatch returns
                // still count for this call.
                cursor = events.Count;
            }
            return Host.Dispatch(JsonConvert.SerializeObject(new { EventType = eventType, EventName = eventName, Data = data }));
        }

        // Makes the page call and returns the JSON the app answers it with (under answerEventName, by default the same).
        public Task<string> Call(string eventType, string eventName, string data, string answerEventName = null, TimeSpan? timeout = null)
        {
            // Not awaited. The answer may be handed back before the call's task completes, and
            // WaitFor still ends at its timeout if it never comes.
            Send(eventType, eventName, data);
            return WaitFor(answerEventName ?? eventName, null, timeout);
        }

        // The JSON of the first event of that name (meeting the predicate) handed to the page since the last call.
        public async Task<string> WaitFor(string eventName, Func<string, bool> predicate = null, TimeSpan? timeout = null)
        {
            DateTime deadline = DateTime.UtcNow + (timeout ?? DefaultTimeout);
            while (true)
            {
                Task signal;
                lock (sync)
                {
                    // The first match from the cursor on is returned. A second WaitFor for the
                    // same name, with no Send between, gives the same event again.
                    foreach (KeyValuePair<string, string> e in events.Skip(cursor))
                    {
                        if (e.Key == eventName && (predicate == null || predicate(e.Value)))
                        {
                            return e.Value;
                        }
                    }
                    // Taken inside the lock, so a line printed after this scan completes this very
                    // signal and no wake-up is lost.
                    signal = printed.Task;
                }
                TimeSpan left = deadline - DateTime.UtcNow;
                if (left <= TimeSpan.Zero)
                {
                    // The message carries the last five lines and every error, so a failed wait
                    // shows what the app did instead.
                    throw new TimeoutException("No " + eventName + " came. Last lines:\n" + string.Join("\n", Lines.TakeLast(5)) + "\nErrors:\n" + string.Join("\n", Errors));
                }
                // Wakes on the next printed line or at the deadline. Either way the events are
                // scanned once more before any timeout is thrown.
                await Task.WhenAny(signal, Task.Delay(left));
            }
        }

        public void Dispose()
        {
            try
            {
                // Only IOException is ignored, for example a file still held open. Other failures
                // of the delete reach the test runner.
                Directory.Delete(AppDataRoot, true);
            }
            catch (IOException)
            {
            }
        }

        private void OnPrinted(string line)
        {
            TaskCompletionSource<bool> signal;
            lock (sync)
            {
                lines.Add(line);
                if (line.StartsWith(NotifyJs, StringComparison.Ordinal))
                {
                    // notifyJS("<event name>", <json>);
                    int comma = line.IndexOf("\", ", StringComparison.Ordinal);
                    string name = JsonConvert.DeserializeObject<string>(line.Substring(NotifyJs.Length, comma + 1 - NotifyJs.Length));
                    events.Add(new KeyValuePair<string, string>(name, line.Substring(comma + 3, line.Length - comma - 5)));
                }
                // The signal is swapped under the lock but completed outside it, so waiters are
                // never woken while the lock is held.
                signal = printed;
                printed = NewSignal();
            }
            signal.TrySetResult(true);
        }

        private static TaskCompletionSource<bool> NewSignal()
        {
            // Continuations run asynchronously, so a woken WaitFor never runs on the host's thread
            // inside OnPrinted.
            return new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        }
    }
}
