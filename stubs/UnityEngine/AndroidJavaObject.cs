// Stand-in for the Unity engine's AndroidJavaObject and AndroidJavaClass (UnityEngine): handles on
// Java objects of the Android player. There is no Java VM here: calls go to javaSide, which a host
// or test that plays the Android side sets (stand-in API); with none set a call throws, as the
// engine does off Android.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        // Stand-in API: the Java side. It gets the object, the method (or static field) name and the
        // arguments (null for a static field read) and returns the result.
        public static Func<AndroidJavaObject, string, object[], object> javaSide;

        readonly string _className;

        public AndroidJavaObject(string className, params object[] args)
        {
            _className = className;
        }

        protected object Invoke(string member, object[] args)
        {
            if (javaSide == null)
                throw new Exception("Java is not available here (" + _className + "." + member + ")");
            return javaSide(this, member, args);
        }

        public void Call(string methodName, params object[] args)
        {
            Invoke(methodName, args ?? new object[0]);
        }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            object result = Invoke(methodName, args ?? new object[0]);
            return result == null ? default(ReturnType) : (ReturnType)result;
        }

        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            object result = Invoke(fieldName, null);
            return result == null ? default(FieldType) : (FieldType)result;
        }
    }
}
