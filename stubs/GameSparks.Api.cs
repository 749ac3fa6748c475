// Stand-in for the game-backend SDK's requests and responses (GameSparks.Api.Requests,
// .Api.Responses), answered by GSLocalBackend from the local backend file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameSparks.Api.Messages;
using GameSparks.Api.Responses;
using GameSparks.Core;
using static GameSparks.Core.GSLocalBackend;

namespace GameSparks.Api.Requests
{
    public class LogEventRequest : GSTypedRequest<LogEventResponse>
    {
        string key;
        readonly Dictionary<string, string> strings = new Dictionary<string, string>();
        readonly Dictionary<string, long> numbers = new Dictionary<string, long>();

        public LogEventRequest SetEventKey(string eventKey) { key = eventKey; return this; }
        public LogEventRequest SetEventAttribute(string name, string value) { strings[name] = value; return this; }
        public LogEventRequest SetEventAttribute(string name, long value) { numbers[name] = value; return this; }

        /// <summary>
        /// Unlike the real service, which passes events to server-side scripts, this answers in
        /// place: the spend event takes currency (300 from a balance of 200 gives
        /// INSUFFICIENT_FUNDS and saves nothing), leaderboards keep the best value, and an
        /// achievement of the same code is earned.
        /// </summary>
        internal override IDictionary<string, object> Answer(Data d)
        {
            if (string.IsNullOrEmpty(key)) return Error("eventKey", "REQUIRED");
            if (key == SpendEvent)
            {
                long amount = numbers.GetValueOrDefault(SpendField);
                if (amount < 0 || amount > d.Currencies.GetValueOrDefault(Currency)) return Error(SpendField, "INSUFFICIENT_FUNDS");
                d.Currencies[Currency] -= amount;
            }
            foreach (var board in GSLocalBackend.Leaderboards.Where(b => b.EventKey == key && numbers.ContainsKey(b.Field)))
            {
                if (!d.Leaderboards.TryGetValue(board.Board, out var entries)) d.Leaderboards[board.Board] = entries = new Dictionary<string, long>();
                if (!entries.TryGetValue(d.DisplayName ?? "", out long best) || numbers[board.Field] > best) entries[d.DisplayName ?? ""] = numbers[board.Field];
            }
            if (GSLocalBackend.Achievements.Any(a => a.ShortCode == key) && !d.Achievements.Contains(key)) d.Achievements.Add(key);
            d.Events.Add(new RecordedEvent { Key = key, Strings = strings, Numbers = numbers, Time = DateTime.UtcNow });
            return Ok();
        }
    }

    public class BuyVirtualGoodsRequest : GSTypedRequest<BuyVirtualGoodResponse>
    {
        long quantity;
        string currency, shortCode;

        public BuyVirtualGoodsRequest SetQuantity(long value) { quantity = value; return this; }
        public BuyVirtualGoodsRequest SetCurrencyShortCode(string value) { currency = value; return this; }
        public BuyVirtualGoodsRequest SetShortCode(string value) { shortCode = value; return this; }

        internal override IDictionary<string, object> Answer(Data d)
        {
            var good = Goods.FirstOrDefault(g => g.ShortCode == shortCode);
            if (good.ShortCode == null || currency != Currency || quantity < 1) return Error("shortCode", "INVALID");
            // Every good is capped at one here, where the real service uses each good's configured
            // maximum; owning one and buying one more gives MAX_QUANTITY.
            if (d.Goods.GetValueOrDefault(shortCode) + quantity > 1) return Error("shortCode", "MAX_QUANTITY");
            long cost = good.Cost * quantity;
            if (cost > d.Currencies.GetValueOrDefault(Currency)) return Error("currencyShortCode", "INSUFFICIENT_FUNDS");
            d.Currencies[Currency] -= cost;
            d.Goods[shortCode] = d.Goods.GetValueOrDefault(shortCode) + quantity;
            return Ok();
        }
    }

    public class AccountDetailsRequest : GSTypedRequest<AccountDetailsResponse>
    {
        internal override IDictionary<string, object> Answer(Data d) => new Dictionary<string, object>
        {
            ["displayName"] = d.DisplayName,
            ["currencies"] = d.Currencies.ToDictionary(c => c.Key, c => (object)c.Value),
            ["virtualGoods"] = d.Goods.ToDictionary(g => g.Key, g => (object)g.Value),
        };
    }

    public class ListVirtualGoodsRequest : GSTypedRequest<ListVirtualGoodsResponse>
    {
        internal override IDictionary<string, object> Answer(Data d) => new Dictionary<string, object>
        {
            ["virtualGoods"] = Goods.Select(g => (IDictionary<string, object>)new Dictionary<string, object>
            {
                ["shortCode"] = g.ShortCode, ["name"] = g.Name, ["description"] = g.Description, ["maxQuantity"] = 1L,
                ["currencyCosts"] = new Dictionary<string, object> { [Currency] = g.Cost },
                ["googlePlayProductId"] = g.ShortCode.Replace("item", "product"),
            }).ToList(),
        };
    }

    public class LeaderboardDataRequest : GSTypedRequest<LeaderboardDataResponse>
    {
        string board;
        long count = 50;

        public LeaderboardDataRequest SetLeaderboardShortCode(string value) { board = value; return this; }
        public LeaderboardDataRequest SetEntryCount(long value) { count = value; return this; }
        /// <summary>
        /// Both are ignored here; in the real SDK they add the top or bottom entries of the board
        /// to the answer.
        /// </summary>
        public LeaderboardDataRequest SetIncludeFirst(long value) => this;
        public LeaderboardDataRequest SetIncludeLast(long value) => this;

        internal override IDictionary<string, object> Answer(Data d)
        {
            var config = GSLocalBackend.Leaderboards.FirstOrDefault(b => b.Board == board);
            if (config.Board == null) return Error("leaderboardShortCode", "INVALID");
            var entries = d.Leaderboards.GetValueOrDefault(board) ?? new Dictionary<string, long>();
            return new Dictionary<string, object>
            {
                ["data"] = entries.OrderByDescending(e => e.Value).Take((int)count).Select((e, i) => (IDictionary<string, object>)new Dictionary<string, object>
                {
                    ["rank"] = (long)i + 1, ["userName"] = e.Key, [config.Field] = e.Value,
                }).ToList(),
            };
        }
    }

    public class ListAchievementsRequest : GSTypedRequest<ListAchievementsResponse>
    {
        internal override IDictionary<string, object> Answer(Data d) => new Dictionary<string, object>
        {
            ["achievements"] = GSLocalBackend.Achievements.Select(a => (IDictionary<string, object>)new Dictionary<string, object>
            {
                ["shortCode"] = a.ShortCode,
                ["name"] = string.Join(" ", a.ShortCode.Split('_').Skip(1).Select(w => char.ToUpper(w[0]) + w.Substring(1))),
                ["description"] = a.Description,
                ["earned"] = d.Achievements.Contains(a.ShortCode),
            }).ToList(),
        };
    }

    /// <summary>Signs in with the social network's access token; the first sign-in makes the player.</summary>
    public class FacebookConnectRequest : GSTypedRequest<AuthenticationResponse>
    {
        string token;

        public FacebookConnectRequest SetAccessToken(string value) { token = value; return this; }

        /// <summary>
        /// Any non-empty token is accepted, and the first sign-in names the player after the
        /// computer's user name; the real service checks the token with the social network.
        /// </summary>
        internal override IDictionary<string, object> Answer(Data d)
        {
            if (string.IsNullOrEmpty(token)) return Error("accessToken", "REQUIRED");
            bool newPlayer = d.DisplayName == null;
            if (newPlayer) d.DisplayName = Environment.UserName;
            return new Dictionary<string, object> { ["displayName"] = d.DisplayName, ["newPlayer"] = newPlayer };
        }
    }

    /// <summary>Asks for an upload URL; made by GSHelper with a file, it also uploads the file into the files folder.</summary>
    public class GetUploadUrlRequest : GSTypedRequest<UploadUrlResponse>
    {
        internal byte[] File;
        internal string FileName;

        /// <summary>
        /// Nothing reaches a server: the file is written into the files folder, completion is
        /// posted on the SDK thread, and the returned URL is that local file's URI.
        /// </summary>
        internal override IDictionary<string, object> Answer(Data d)
        {
            string id = Guid.NewGuid().ToString("N");
            string path = UploadPath(id);
            if (File != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                System.IO.File.WriteAllBytes(path, File);
                GS.Post(() => UploadCompleteMessage.Listener?.Invoke(new UploadCompleteMessage(new Dictionary<string, object> { ["uploadId"] = id })));
            }
            return new Dictionary<string, object> { ["url"] = new Uri(path).AbsoluteUri };
        }

        internal static string UploadPath(string id) => Path.Combine(global::Android.App.Application.Context.FilesDir, "uploads", id);
    }

    public class GetUploadedRequest : GSTypedRequest<UploadedResponse>
    {
        string id;

        public GetUploadedRequest SetUploadId(string value) { id = value; return this; }

        internal override IDictionary<string, object> Answer(Data d)
        {
            string path = GetUploadUrlRequest.UploadPath(id ?? "");
            if (!System.IO.File.Exists(path)) return Error("uploadId", "INVALID");
            return new Dictionary<string, object> { ["url"] = new Uri(path).AbsoluteUri };
        }
    }
}

namespace GameSparks.Api.Responses
{
    public class LogEventResponse : GSTypedResponse { public LogEventResponse(IDictionary<string, object> data) : base(data) { } }
    public class BuyVirtualGoodResponse : GSTypedResponse { public BuyVirtualGoodResponse(IDictionary<string, object> data) : base(data) { } }
    public class UploadUrlResponse : GSTypedResponse { public UploadUrlResponse(IDictionary<string, object> data) : base(data) { } }

    public class UploadedResponse : GSTypedResponse
    {
        public UploadedResponse(IDictionary<string, object> data) : base(data) { }
        public string Url => Get<string>("url");
    }

    public class AuthenticationResponse : GSTypedResponse
    {
        public AuthenticationResponse(IDictionary<string, object> data) : base(data) { }
        public string DisplayName => Get<string>("displayName");
        public bool? NewPlayer => Get<bool?>("newPlayer");
    }

    public class AccountDetailsResponse : GSTypedResponse
    {
        public AccountDetailsResponse(IDictionary<string, object> data) : base(data) { }
        public GSData Currencies => GetData("currencies");
        public GSData VirtualGoods => GetData("virtualGoods");
    }

    public class ListVirtualGoodsResponse : GSTypedResponse
    {
        public ListVirtualGoodsResponse(IDictionary<string, object> data) : base(data) { }
        public GSEnumerable<_VirtualGood> VirtualGoods => GetList("virtualGoods", g => new _VirtualGood(g));

        public class _VirtualGood : GSTypedResponse
        {
            public _VirtualGood(IDictionary<string, object> data) : base(data) { }
            public string ShortCode => Get<string>("shortCode");
            public string Name => Get<string>("name");
            public string Description => Get<string>("description");
            public long? MaxQuantity => Get<long?>("maxQuantity");
            public GSData CurrencyCosts => GetData("currencyCosts");
            public string GooglePlayProductId => Get<string>("googlePlayProductId");
        }
    }

    public class LeaderboardDataResponse : GSTypedResponse
    {
        public LeaderboardDataResponse(IDictionary<string, object> data) : base(data) { }
        public GSEnumerable<_LeaderboardData> Data => GetList("data", e => new _LeaderboardData(e));

        public class _LeaderboardData : GSTypedResponse
        {
            public _LeaderboardData(IDictionary<string, object> data) : base(data) { }
            public long? Rank => Get<long?>("rank");
            public string UserName => Get<string>("userName");
        }
    }

    public class ListAchievementsResponse : GSTypedResponse
    {
        public ListAchievementsResponse(IDictionary<string, object> data) : base(data) { }
        public GSEnumerable<_Achievement> Achievements => GetList("achievements", a => new _Achievement(a));

        public class _Achievement : GSTypedResponse
        {
            public _Achievement(IDictionary<string, object> data) : base(data) { }
            public string Name => Get<string>("name");
            public string Description => Get<string>("description");
            public bool? Earned => Get<bool?>("earned");
        }
    }
}
