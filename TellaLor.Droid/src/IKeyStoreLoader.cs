/*
 * Declares one operation that loads a given key store empty with a password.
 */
using Java.Security;

namespace TellaLor.Droid
{
    public interface IKeyStoreLoader
    {
        void LoadEmptyKeyStore(KeyStore ks, char[] password);
    }
}
