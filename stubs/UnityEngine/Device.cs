// Stand-in for the device side of Unity: the Java bridge (AndroidJavaClass, AndroidJavaObject) and
// the on-screen keyboard (TouchScreenKeyboard). No device: Java calls are recorded and answer
// defaults (a placeholder object where an object is asked for, Android's values for the intent
// fields the game reads); the keyboard's text and done state are set by the host (its `type`
// command).
using System.Collections.Generic;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        // Driver hook (not Unity's): every Java call asked for, oldest first, as
        // "class-or-object.member" with its arguments.
        public static readonly List<KeyValuePair<string, object[]>> calls = new List<KeyValuePair<string, object[]>>();

        internal readonly string javaName;

        // The static fields the game reads, with the values Android gives them.
        private static readonly Dictionary<string, string> staticValues = new Dictionary<string, string>
        {
            { "android.content.Intent.ACTION_SEND", "android.intent.action.SEND" },
            { "android.content.Intent.EXTRA_TEXT", "android.intent.extra.TEXT" }
        };

        public AndroidJavaObject(string className, params object[] args) : this(className, false)
        {
            calls.Add(new KeyValuePair<string, object[]>("new " + className, args));
        }

        internal AndroidJavaObject(string javaName, bool unused) { this.javaName = javaName; }

        internal static T Answer<T>(string target, string member, object[] args)
        {
            calls.Add(new KeyValuePair<string, object[]>(target + "." + member, args));
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(target + "." + member, false);
            if (typeof(T) == typeof(string) && staticValues.TryGetValue(target + "." + member, out string value)) return (T)(object)value;
            return default(T);
        }

        public void Call(string methodName, params object[] args) { Answer<object>(javaName, methodName, args); }

        public ReturnType Call<ReturnType>(string methodName, params object[] args) { return Answer<ReturnType>(javaName, methodName, args); }

        public FieldType GetStatic<FieldType>(string fieldName) { return Answer<FieldType>(javaName, fieldName, new object[0]); }

        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) { return Answer<ReturnType>(javaName, methodName, args); }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className, false) {}
    }

    public enum TouchScreenKeyboardType { Default }

    public class TouchScreenKeyboard
    {
        public enum Status { Visible, Done, Canceled, LostFocus }

        private static TouchScreenKeyboard open;

        public string text { get; set; }
        public Status status { get; private set; }
        public bool done { get { return status == Status.Done; } }
        public bool wasCanceled { get { return status == Status.Canceled; } }
        public bool active
        {
            get { return status == Status.Visible; }
            set { if (value) status = Status.Visible; else if (active) status = Status.LostFocus; }
        }

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default)
        {
            open = new TouchScreenKeyboard { text = text ?? "", status = Status.Visible };
            return open;
        }

        // Driver hook (not Unity's): the open keyboard takes text and closes (done). False when no
        // keyboard is open.
        public static bool Type(string text)
        {
            if (open == null || !open.active) return false;
            open.text = text;
            open.status = Status.Done;
            return true;
        }
    }
}
