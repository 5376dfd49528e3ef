// Stand-in for Unity's Android JNI bridge (UnityEngine.AndroidJNI, AndroidJNIHelper, jvalue); no Java VM here: calls are recorded and find nothing (IntPtr.Zero).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct jvalue
    {
    }

    public static class AndroidJNIHelper
    {
        public static jvalue[] CreateJNIArgArray(object[] args)
        {
            // Every slot stays a default jvalue and the values in args are dropped, unlike Unity,
            // which converts each argument into its jvalue.
            return new jvalue[args.Length];
        }
    }

    public static class AndroidJNI
    {
        public static readonly List<string> Calls = new List<string>();

        public static int AttachCurrentThread()
        {
            Calls.Add("AttachCurrentThread");
            return 0;
        }

        public static IntPtr FindClass(string name)
        {
            Calls.Add("FindClass " + name);
            return IntPtr.Zero;
        }

        public static IntPtr GetMethodID(IntPtr clazz, string name, string sig)
        {
            Calls.Add("GetMethodID " + name + " " + sig);
            return IntPtr.Zero;
        }

        public static IntPtr GetStaticMethodID(IntPtr clazz, string name, string sig)
        {
            Calls.Add("GetStaticMethodID " + name + " " + sig);
            return IntPtr.Zero;
        }

        public static IntPtr CallStaticObjectMethod(IntPtr clazz, IntPtr methodID, jvalue[] args)
        {
            Calls.Add("CallStaticObjectMethod");
            return IntPtr.Zero;
        }

        public static void CallVoidMethod(IntPtr obj, IntPtr methodID, jvalue[] args)
        {
            Calls.Add("CallVoidMethod");
        }
    }
}
