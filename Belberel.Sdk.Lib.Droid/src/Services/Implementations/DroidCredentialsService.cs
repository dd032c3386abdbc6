/*
 * Keeps one set of credentials per app in the Xamarin.Auth account store. The set holds a
 * username, a password stored as the "Password" account property, and any custom string
 * properties. Every read and write looks up the first account stored under a service name that is
 * built once from the app settings. The store is created lazily from the current activity on first
 * use, so an activity must be available by then.
 */
using Android.Runtime;
using Dordenor.Sdk.Log;
using Belberel.Sdk.Abstractions.Services;
using Plugin.CurrentActivity;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Xamarin.Auth;
using Dordenor.Sdk.Abstractions.Data;

namespace Belberel.Sdk.Lib.Droid.Services.Implementations
{
    [Preserve(AllMembers = true)]
    public class DroidCredentialsService : ICredentialsService
    {

        #region fields
        readonly string appName;
        AccountStore accountStore;
        /// <summary>
        /// The store is created on first access and reused by every later call.
        /// </summary>
        AccountStore AccountStore
        {
            get
            {
                if (accountStore == null)
                {
                    accountStore = AccountStore.Create(CrossCurrentActivity.Current.Activity);
                }

                return accountStore;
            }
        }
        #endregion

        #region constructor
        public DroidCredentialsService(AppSettings appSettings)
        {
            // This service name scopes every account lookup and save.
            appName = appSettings.AppName + (appSettings.Environment != "prod" ? string.Empty : "-" + appSettings.Environment);
        }
        #endregion

        #region properties
        /// <summary>
        /// Null when no account is stored or the account has no username.
        /// </summary>
        public string UserName => AccountStore.FindAccountsForService(appName)?.FirstOrDefault()?.Username;
        public string Password
        {
            get
            {
                string password = null;
                Account account = AccountStore.FindAccountsForService(appName)?.FirstOrDefault();
                if (account != null)
                {
                    // The result stays null when the account has no "Password" property.
                    account.Properties.TryGetValue("Password", out password);
                }

                return password;
            }
        }

        public string GetCustomProperty(string key)
        {
            string value = null;
            // The null-conditional calls make this return null both when no account exists and
            // when the key is missing.
            AccountStore.FindAccountsForService(appName)?.FirstOrDefault()?.Properties.TryGetValue(key, out value);
            return value;
        }

        /// <summary>
        /// Copies every property of the first account, including "Password", except the keys listed
        /// in excludedProperties. Returns an empty dictionary when no account is stored.
        /// </summary>
        public Dictionary<string, string> ReadAllCustomProperties(params string[] excludedProperties)
        {
            Dictionary<string, string> allProperties = new Dictionary<string, string>();
            Account account = AccountStore.FindAccountsForService(appName)?.FirstOrDefault();

            if (account != null)
            {
                foreach (var property in account.Properties)
                {
                    if (!excludedProperties.Contains(property.Key))
                    {
                        allProperties[property.Key] = property.Value;
                    }
                }
            }

            return allProperties;
        }
        #endregion

        #region methods
        /// <summary>
        /// Stores data into secured storage.
        /// </summary>
        public void SaveCredentials(string userName, string password)
        {
            SaveCredentials(userName, password, null);
        }

        /// <summary>
        /// Stores data into secured storage.
        /// Can be used for widely different purposes.
        /// </summary>
        public void SaveCredentials(string userName, string password, Dictionary<string, string> customFields)
        {
            // The existing first account is deleted before saving, so the new account takes its
            // place.
            DeleteCredentials();
            Account account = new Account();
            // Blank or whitespace values are left out rather than stored as empty.
            if (!string.IsNullOrWhiteSpace(userName))
            {
                account.Username = userName;
            }
            if (!string.IsNullOrWhiteSpace(password))
            {
                account.Properties["Password"] = password;
            }
            if (customFields != null)
            {
                // Custom fields are written after the password, so a custom "Password" key
                // overrides it.
                foreach (var field in customFields)
                {
                    account.Properties[field.Key] = field.Value;
                }
            }
            AccountStore.Save(account, appName);
        }

        public void UpdatePassword(string newPassword)
        {
            // Does nothing for a blank password or when no account is stored; the account's other
            // properties keep their values.
            if (!string.IsNullOrWhiteSpace(newPassword))
            {
                Account account = AccountStore.FindAccountsForService(this.appName)?.FirstOrDefault();
                if (account != null)
                {
                    account.Properties["Password"] = newPassword;
                    AccountStore.Save(account, this.appName);
                }
            }
        }

        public void DeleteCredentials()
        {
            Account account = AccountStore.FindAccountsForService(appName)?.FirstOrDefault();
            if (account != null)
            {
                AccountStore.Delete(account, appName);
            }
        }

        public bool DoesCredentialsExist()
        {
            return AccountStore.FindAccountsForService(appName).Any();
        }
        #endregion
    }
}
