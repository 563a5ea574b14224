/*
 * Calls Java's KeyStore.load(InputStream, char[]) through JNI with a null stream, which sets the
 * key store up empty. Afterwards it copies the Java password array back into the managed array.
 */
using System;

namespace TellaLor.Droid
{ 
    public class KeyStoreLoader : IKeyStoreLoader
    {
        static IntPtr id_load_Ljava_io_InputStream_arrayC;
        

        public void LoadEmptyKeyStore(Java.Security.KeyStore ks, char[] password)
        {
            // The method ID is looked up only once, from the class of the first key store passed
            // in, and is then cached in the static field for later calls.
            if (KeyStoreLoader.id_load_Ljava_io_InputStream_arrayC == IntPtr.Zero)
                KeyStoreLoader.id_load_Ljava_io_InputStream_arrayC = Android.Runtime.JNIEnv.GetMethodID(ks.Class.Handle, "load", "(Ljava/io/InputStream;[C)V");
            IntPtr nullStream = IntPtr.Zero;
            IntPtr passwordArray = Android.Runtime.JNIEnv.NewArray((Array)password);
            Android.Runtime.JNIEnv.CallVoidMethod(ks.Handle, KeyStoreLoader.id_load_Ljava_io_InputStream_arrayC, new Android.Runtime.JValue[2]
            {
    new Android.Runtime.JValue(nullStream),
    new Android.Runtime.JValue(passwordArray)
            });
            Android.Runtime.JNIEnv.DeleteLocalRef(nullStream);
            if (password != null)
            {
                // Copying back makes any change the Java side made to the password array visible
                // in the caller's array.
                Android.Runtime.JNIEnv.CopyArray(passwordArray, (Array)password);
                Android.Runtime.JNIEnv.DeleteLocalRef(passwordArray);
            }
        }
    }
}
