// Stand-in for the mobile toolkit libraries Xamarin.Auth (accounts kept in a file in the app's
// files folder; sign-in completes at once with the local account) and Xamarin.Essentials.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Xamarin.Auth
{
    public class Account
    {
        public Account() { }
        public Account(string username, IDictionary<string, string> properties)
        {
            Username = username;
            Properties = new Dictionary<string, string>(properties);
        }

        public string Username { get; set; }
        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();
    }

    /// <summary>Accounts by service, kept in accounts.json in the files folder.</summary>
    public class AccountStore
    {
        static readonly object gate = new object();
        readonly string file;

        AccountStore(string file) { this.file = file; }

        public static AccountStore Create(global::Android.Content.Context context) =>
            new AccountStore(Path.Combine(context.FilesDir, "accounts.json"));

        Dictionary<string, List<Account>> Read() => File.Exists(file)
            ? JsonSerializer.Deserialize<Dictionary<string, List<Account>>>(File.ReadAllText(file))
            : new Dictionary<string, List<Account>>();

        void Write(Dictionary<string, List<Account>> all) => File.WriteAllText(file, JsonSerializer.Serialize(all));

        public IEnumerable<Account> FindAccountsForService(string serviceId)
        {
            lock (gate) return Read().TryGetValue(serviceId, out var list) ? list : new List<Account>();
        }

        public void Save(Account account, string serviceId)
        {
            lock (gate)
            {
                var all = Read();
                if (!all.TryGetValue(serviceId, out var list)) all[serviceId] = list = new List<Account>();
                list.RemoveAll(a => a.Username == account.Username);
                list.Add(account);
                Write(all);
            }
        }

        public void Delete(Account account, string serviceId)
        {
            lock (gate)
            {
                var all = Read();
                if (all.TryGetValue(serviceId, out var list) && list.RemoveAll(a => a.Username == account.Username) > 0)
                    Write(all);
            }
        }
    }

    public class AuthenticatorCompletedEventArgs : EventArgs
    {
        public AuthenticatorCompletedEventArgs(Account account) { Account = account; }
        public Account Account { get; }
        public bool IsAuthenticated => Account != null;
    }

    /// <summary>
    /// Sign-in with no provider to ask: starting its UI signs in the phone's user as a local
    /// account. Completed is heard by handlers added before or after that.
    /// </summary>
    public class OAuth2Authenticator
    {
        AuthenticatorCompletedEventArgs result;
        EventHandler<AuthenticatorCompletedEventArgs> completed;

        /// <summary>
        /// Every argument is ignored here, where the library opens the provider's page at
        /// authorizeUrl and waits for redirectUrl.
        /// </summary>
        public OAuth2Authenticator(string clientId, string scope, Uri authorizeUrl, Uri redirectUrl, object getUsernameAsync = null, bool isUsingNativeUI = false) { }

        public event EventHandler<AuthenticatorCompletedEventArgs> Completed
        {
            // A handler added after sign-in is called at once with the kept result, unlike the
            // library's plain event.
            add { completed += value; if (result != null) value(this, result); }
            remove { completed -= value; }
        }

        public global::Android.Content.Intent GetUI(global::Android.Content.Context context)
        {
            return new global::Android.Content.Intent
            {
                Start = () =>
                {
                    result = new AuthenticatorCompletedEventArgs(new Account(Environment.UserName,
                        new Dictionary<string, string> { ["access_token"] = Guid.NewGuid().ToString("N") }));
                    completed?.Invoke(this, result);
                }
            };
        }
    }
}

namespace Xamarin.Essentials
{
    public static class Platform
    {
        /// <summary>
        /// Empty here, where Xamarin.Essentials' Init records the activity for its later calls.
        /// </summary>
        public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle) { }
    }
}
