// Stand-in for Xamarin.Auth's account store: accounts kept per service in a file in the
// application's files folder, so a new store reads what an earlier one saved.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Xamarin.Auth
{
    public class Account
    {
        public string Username { get; set; }
        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();
    }

    public class AccountStore
    {
        private readonly string path;

        private AccountStore(string path) => this.path = path;

        public static AccountStore Create(Android.Content.Context context) =>
            new AccountStore(Path.Combine(context.FilesDir, "accounts.json"));

        public IEnumerable<Account> FindAccountsForService(string serviceId) =>
            Read().TryGetValue(serviceId, out var accounts) ? accounts : Enumerable.Empty<Account>();

        /// <summary>
        /// Replaces the service's account with the same user name.
        /// </summary>
        public void Save(Account account, string serviceId) =>
            Write(serviceId, accounts => accounts.Where(a => a.Username != account.Username).Append(account));

        public void Delete(Account account, string serviceId) =>
            Write(serviceId, accounts => accounts.Where(a => a.Username != account.Username));

        private Dictionary<string, List<Account>> Read() =>
            File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, List<Account>>>(File.ReadAllText(path)) : new Dictionary<string, List<Account>>();

        private void Write(string serviceId, System.Func<IEnumerable<Account>, IEnumerable<Account>> change)
        {
            var store = Read();
            store[serviceId] = change(store.TryGetValue(serviceId, out var accounts) ? accounts : new List<Account>()).ToList();
            File.WriteAllText(path, JsonSerializer.Serialize(store));
        }
    }
}
