// Stand-ins for the mobile platform plugins: IOSCanOpenURL (iOS URL-scheme check), UnityEngine.AndroidJavaClass
// and AndroidJavaObject (Android Java calls), and the BestHTTP namespace (only a using in ApiHandler).
// None of these platforms is here: CheckUrl answers false and every Java call throws
// PlatformNotSupportedException.
using System;

public static class IOSCanOpenURL
{
    public static bool CheckUrl(string url)
    {
        return false;
    }
}

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        readonly string className;

        internal AndroidJavaObject(string className)
        {
            this.className = className;
        }

        public T GetStatic<T>(string fieldName)
        {
            throw Refuse();
        }

        public T Call<T>(string methodName, params object[] args)
        {
            throw Refuse();
        }

        public void Call(string methodName, params object[] args)
        {
            throw Refuse();
        }

        public void Dispose()
        {
        }

        private PlatformNotSupportedException Refuse()
        {
            return new PlatformNotSupportedException("Android Java (" + className + ") is not available on this platform.");
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}

namespace BestHTTP
{
    // Marker so that "using BestHTTP;" compiles; the game uses no member of BestHTTP.
    internal static class BestHTTPMarker
    {
    }
}
