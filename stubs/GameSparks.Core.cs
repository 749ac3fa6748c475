// Stand-in for the game-backend SDK's core (GameSparks.Core, .Api, .Api.Messages): requests are
// answered from a local file (backend.json in the app's files folder) that keeps the player's
// account, currency balance (starting at 0), owned goods, recorded events, leaderboard entries
// and achievements. Callbacks run on the SDK's own thread, one at a time, as the SDK does.
// Nothing grants currency or goods except GSLocalBackend.Grant*, which only a test calls.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;

namespace GameSparks.Core
{
    public interface IGSPlatform { }

    public enum GSRequestType { Sync }

    public static class GS
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static readonly object gate = new object();
        static Action<bool> available;
        internal static bool Available;

        static GS()
        {
            new Thread(() =>
            {
                foreach (var action in queue.GetConsumingEnumerable())
                {
                    try { action(); }
                    catch (Exception e) { Console.Error.WriteLine("GS callback: " + e); }
                }
            }) { IsBackground = true, Name = "GS" }.Start();
        }

        internal static void Post(Action action) => queue.Add(action);

        /// <summary>Raised on the SDK thread when the service comes or goes; a handler added while it is up hears so at once.</summary>
        public static event Action<bool> GameSparksAvailable
        {
            add { lock (gate) { available += value; if (Available) Post(() => value(true)); } }
            remove { lock (gate) available -= value; }
        }

        public static void Initialise(IGSPlatform platform) => SetAvailable(true);
        public static void Disconnect() => SetAvailable(false);
        public static void ShutDown() { lock (gate) Available = false; }

        static void SetAvailable(bool up)
        {
            lock (gate)
            {
                Available = up;
                var handlers = available;
                if (handlers != null) Post(() => handlers(up));
            }
        }
    }

    public class GSData
    {
        public GSData(IDictionary<string, object> data) { BaseData = data; }
        public IDictionary<string, object> BaseData { get; }
        public long? GetLong(string name) => BaseData.TryGetValue(name, out var v) && v != null ? Convert.ToInt64(v) : (long?)null;
    }

    public class GSEnumerable<T> : IEnumerable<T>
    {
        readonly List<T> items;
        internal GSEnumerable(IEnumerable<T> items) { this.items = items.ToList(); }
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    /// <summary>A response: its JSON object; an "error" member means it failed.</summary>
    public class GSTypedResponse
    {
        public GSTypedResponse(IDictionary<string, object> data) { JSONData = data; }
        public IDictionary<string, object> JSONData { get; }
        public bool HasErrors => JSONData.ContainsKey("error");

        protected T Get<T>(string name) => JSONData.TryGetValue(name, out var v) ? (T)v : default;
        protected GSData GetData(string name) => JSONData.TryGetValue(name, out var v) ? new GSData((IDictionary<string, object>)v) : null;
        protected GSEnumerable<T> GetList<T>(string name, Func<IDictionary<string, object>, T> make) =>
            new GSEnumerable<T>(Get<IEnumerable<IDictionary<string, object>>>(name)?.Select(make) ?? Enumerable.Empty<T>());
    }

    /// <summary>A request: Send answers it from the backend file and calls back on the SDK thread.</summary>
    public abstract class GSTypedRequest<TResponse> where TResponse : GSTypedResponse
    {
        internal abstract IDictionary<string, object> Answer(GSLocalBackend.Data data);

        public void Send(Action<TResponse> callback)
        {
            var json = GS.Available ? GSLocalBackend.Handle(Answer) : GSLocalBackend.Error("connection", "NOT_AVAILABLE");
            var response = (TResponse)Activator.CreateInstance(typeof(TResponse), json);
            GS.Post(() => callback?.Invoke(response));
        }
    }

    /// <summary>The backend's store: one JSON file in the files folder, and the fixed catalogue of goods and achievements.</summary>
    public static class GSLocalBackend
    {
        public class RecordedEvent
        {
            public string Key { get; set; }
            public Dictionary<string, string> Strings { get; set; }
            public Dictionary<string, long> Numbers { get; set; }
            public DateTime Time { get; set; }
        }

        public class Data
        {
            public string DisplayName { get; set; }
            public Dictionary<string, long> Currencies { get; set; } = new Dictionary<string, long> { [Currency] = 0 };
            public Dictionary<string, long> Goods { get; set; } = new Dictionary<string, long>();
            public List<RecordedEvent> Events { get; set; } = new List<RecordedEvent>();
            public Dictionary<string, Dictionary<string, long>> Leaderboards { get; set; } = new Dictionary<string, Dictionary<string, long>>();
            public List<string> Achievements { get; set; } = new List<string>();
        }

        internal const string Currency = "hero_bucks";

        /// <summary>Virtual goods: one of each at most, priced in the currency, also sold by the store as "product_…".</summary>
        internal static readonly (string ShortCode, string Name, string Description, long Cost)[] Goods =
        {
            ("item_no_ads", "No Ads", "Play without adverts", 500),
            ("item_mode_firstclass", "First Class", "Unlock 2, 3 and 4 day matches", 300),
            ("item_mode_beach", "Beach", "Unlock beach matches", 200),
            ("item_mode_hk6", "Hong Kong Sixes", "Unlock Hong Kong Sixes", 200),
        };

        /// <summary>Achievements, each earned by logging the event of the same short code.</summary>
        internal static readonly (string ShortCode, string Description)[] Achievements =
        {
            ("event_batting_progress", "Most improved batsman"), ("event_bowling_progress", "Most improved bowler"),
            ("event_batting_star", "Best batsman"), ("event_bowling_star", "Best bowler"),
            ("event_maiden_wicket", "Bowl an over with a wicket, without conceding a run"),
            ("event_pinch_hitter", "Hit 6 consecutive fours"), ("event_in_the_gap", "Hit 3 consecutive fours"),
            ("event_master_blaster", "Hit 6 consecutive sixes"), ("event_go_fetch", "Hit 3 consecutive sixes"),
            ("event_centurion", "Score a 100 in any format"), ("event_nurdler", "Score a 50 at a strike rate of less than 50"),
            ("event_striker", "Score a 50 at a strike rate of more than 200"),
            ("event_tenner", "Take 10 wickets in a match"), ("event_fiver", "Take 5 wickets in an inning"),
        };

        /// <summary>Leaderboards, each fed by one event attribute (the player's best value is kept).</summary>
        internal static readonly (string Board, string EventKey, string Field)[] Leaderboards =
        {
            ("leaderboard_career_mvp", "event_submit_career", "field_experience"),
        };

        /// <summary>The event that spends currency, and its amount attribute.</summary>
        internal const string SpendEvent = "event_spend", SpendField = "field_amount";

        static readonly object gate = new object();

        static string FilePath => Path.Combine(global::Android.App.Application.Context.FilesDir, "backend.json");

        internal static IDictionary<string, object> Handle(Func<Data, IDictionary<string, object>> answer)
        {
            lock (gate)
            {
                var data = File.Exists(FilePath) ? JsonSerializer.Deserialize<Data>(File.ReadAllText(FilePath)) : new Data();
                var json = answer(data);
                if (!json.ContainsKey("error"))
                    File.WriteAllText(FilePath, JsonSerializer.Serialize(data, new JsonSerializerOptions { WriteIndented = true }));
                return json;
            }
        }

        internal static IDictionary<string, object> Error(string field, string message) =>
            new Dictionary<string, object> { ["error"] = new Dictionary<string, object> { [field] = message } };

        internal static IDictionary<string, object> Ok() => new Dictionary<string, object>();

        /// <summary>A test's own call: adds to the player's balance of a currency.</summary>
        public static void GrantCurrency(string shortCode, long amount) =>
            Handle(d => { d.Currencies[shortCode] = d.Currencies.GetValueOrDefault(shortCode) + amount; return Ok(); });

        /// <summary>A test's own call: gives the player goods.</summary>
        public static void GrantGoods(string shortCode, long quantity) =>
            Handle(d => { d.Goods[shortCode] = d.Goods.GetValueOrDefault(shortCode) + quantity; return Ok(); });
    }
}

namespace GameSparks.Api
{
    public static class GSHelper
    {
        /// <summary>A request for an upload URL that, once answered, uploads the file.</summary>
        public static Requests.GetUploadUrlRequest GetUploadUrlRequestAndUploadFile(byte[] data, string fileName) =>
            new Requests.GetUploadUrlRequest { File = data, FileName = fileName };
    }
}

namespace GameSparks.Api.Messages
{
    /// <summary>Sent by the backend when an uploaded file has arrived.</summary>
    public class UploadCompleteMessage : Core.GSTypedResponse
    {
        public static Action<UploadCompleteMessage> Listener;

        public UploadCompleteMessage(IDictionary<string, object> data) : base(data) { }
        public string UploadId => Get<string>("uploadId");
    }
}

namespace TestAndroid
{
    /// <summary>The backend SDK's platform for an Android activity.</summary>
    public class GSPlatform : GameSparks.Core.IGSPlatform
    {
        public GSPlatform(global::Android.App.Activity activity) { }
    }
}
