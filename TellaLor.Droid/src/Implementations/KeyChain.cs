/*
 * String key-value store kept as a Java KeyStore in a private app file. Each value is saved as the
 * UTF-8 text of a secret key entry. The constructor loads the file, or an empty store when the
 * file is missing or unreadable, and every change is written back at once under a static lock
 * shared by all instances. Find also moves values found only in plain app settings into the store
 * and removes them from settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Autofac;
using Java.IO;
using Java.Security;
using Javax.Crypto;
using Landedor.ApiClient;
using Landedor.ApiClient.Analytics;
using TellaLor.Core;
using Xamarin.Forms;

namespace TellaLor.Droid.Implementations
{
    public class KeyChain : TellaLor.Core.IKeyChain
    {
        /// <summary>
        /// Wraps a string's UTF-8 bytes as a "RAW" secret key, so the KeyStore can hold text in a
        /// SecretKeyEntry. GetEncoded returns the same array each time.
        /// </summary>
        private class SecretAccount : Java.Lang.Object, ISecretKey
        {
            private byte[] _bytes;

            public SecretAccount(string password)
            {
                _bytes = System.Text.Encoding.UTF8.GetBytes(password);
            }

            public byte[] GetEncoded()
            {
                return _bytes;
            }

            public new string Algorithm => "RAW";

            public string Format => "RAW";
        }

        private Android.Content.Context context;
        private KeyStore ks;
        private KeyStore.PasswordProtection prot;
        private IKeyStoreLoader keystoreLoader;
		private ILoggerManager _logger;
		/// <summary>
		/// Resolved on first use, because the container may not exist yet when KeyChain is built. A
		/// null result is not cached, so the next access tries again.
		/// </summary>
		private ILoggerManager Logger { get => _logger ?? (_logger = TellaLor.Core.AppSettings.Instance.IoCContainer?.Resolve<ILoggerManager>()); }

        /// <summary>
        /// Static because every instance reads and writes the same file.
        /// </summary>
        private static readonly object fileLock = new object();
        private const string FileName = ("_landedorFile");
        /// <summary>
        /// The same characters protect both the store file and each entry.
        /// </summary>
        private readonly static char[] Password = ("KEYSTORE_PASSWORD_PLACEHOLDER").ToCharArray();

        public KeyChain(IKeyStoreLoader keystoreLoader)
        {
            context = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.ApplicationContext;

            ks = KeyStore.GetInstance(KeyStore.DefaultType);
            prot = new KeyStore.PasswordProtection(Password);
            this.keystoreLoader = keystoreLoader;

            try
            {
                lock (fileLock)
                {
                    using (Stream inputStream = context.OpenFileInput(FileName))
                    {
                        ks.Load(inputStream, Password);
                    }
                }
            }
            catch (Java.IO.FileNotFoundException)//Writes keystore to file for later retrieval. Require context. Called on first load of keystore.
            {
                LoadEmptyKeyStore(Password);
			}
            catch (Java.IO.IOException)
            {
                LoadEmptyKeyStore(Password);
            }

            // Always writes, so after construction the file exists and matches the store in
            // memory.
            Save();
        }

        private void LoadEmptyKeyStore(char[] password)
        {
            keystoreLoader.LoadEmptyKeyStore(ks, password);
        }


        /// <summary>
        /// Each Delete rewrites the file, so clearing n aliases writes the file n times.
        /// </summary>
        public void Clear()
        {
            var keys = ks.Aliases();
            while (keys.HasMoreElements)
                Delete(keys.NextElement().ToString());
        }

        /// <summary>
        /// Reads the entry and turns its text into T with ToTypeValue. An entry that cannot be
        /// recovered is deleted, logged and treated as missing. A missing entry or empty text falls
        /// back to settings, and a non-null settings value is saved here and removed from settings.
        /// For example, a key only in settings as "abc" returns "abc" and is read from the store
        /// next time. A value saved as null is stored as empty text, so it always takes the
        /// settings path.
        /// </summary>
        public T Find<T>(string key, T defaultValue = default(T))
        {
            KeyStore.SecretKeyEntry thekey = null;
            try
			{
                thekey = ks.GetEntry(key, prot) as KeyStore.SecretKeyEntry;

            }
            catch (UnrecoverableEntryException e)
            {
                //Error reading key from KeyStore
                thekey = null;
                this.Delete(key);
                Logger.TrackEvent("Keychain.Find", "No entry matching key " + key + " in keystore", new Dictionary<string, string> { { "message", e.Message } });
            }
			if (thekey != null)
			{
				var bytes = thekey.SecretKey.GetEncoded();

				var result = System.Text.Encoding.UTF8.GetString(bytes);
				if (string.IsNullOrEmpty(result))
				{
					var value = SettingsHelper.GetValueOrDefaultFromSettings<T>(key, defaultValue);
					if (value == null) { return defaultValue; }
					this.Save(key, value);
					Plugin.Settings.CrossSettings.Current.Remove(key);
					return value;
				}

				return result.ToTypeValue<T>(defaultValue);
			} 
			else
			{
				var value = SettingsHelper.GetValueOrDefaultFromSettings<T>(key, defaultValue);
				if (value == null) { return defaultValue; }
				this.Save(key, value);
				Plugin.Settings.CrossSettings.Current.Remove(key);
				return value;
			}          
        }

        public void Save<T>(string key, T value)
        {
            // Any value is stored as its ToString text, and null becomes empty.
            var account = new SecretAccount(value?.ToString() ?? string.Empty);
            var entry = new KeyStore.SecretKeyEntry(account);

            // A KeyStoreException is logged and swallowed. The entry is not added, and the file is
            // not rewritten.
            try
            {
                ks.SetEntry(key, entry, prot);
                Save();
            }
            catch (KeyStoreException e)
            {
                //Key couldn't be added to keystore
                Logger.TrackEvent("KeyChain", "Could not add " + key + " to KeyChain", new Dictionary<string, string> { { "message", e.Message } });
            }
        }

        public void Delete(string key)
        {
            try
            {
                ks.DeleteEntry(key);
                Save();
            }
            catch (KeyStoreException e)
            {
                // key couldn't be deleted from keystore
                Logger.TrackEvent("KeyChain", "could not remove " + key + " from KeyChain", new Dictionary<string, string> { { "message", e.Message } });
            }
        }

        /// <summary>
        /// Replaces the file's contents with the whole store, under the lock so a write cannot
        /// overlap the constructor's read.
        /// </summary>
        void Save()// Writes current in-memory KeyStore to file for later retrieval. Requires context.
        {
            lock (fileLock)
            {
                using (Stream outputStream = context.OpenFileOutput(FileName, FileCreationMode.Private))
                {
                    ks.Store(outputStream, Password);
                }
            }
        }
    }
}
