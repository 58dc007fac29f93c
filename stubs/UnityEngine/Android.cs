// Stand-in for Unity's Android Java bridge: just the Intent, Uri, File and UnityPlayer calls that sharing makes; startActivity logs the intent.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public class AndroidJavaObject {
		const string Intent = "android.content.Intent";
		const string Uri = "android.net.Uri";
		const string JavaFile = "java.io.File";
		const string UnityPlayer = "com.unity3d.player.UnityPlayer";
		const string Activity = "com.unity3d.player.UnityPlayerActivity";
		const string ActionSend = "android.intent.action.SEND";
		const string ActionChooser = "android.intent.action.CHOOSER";
		const string ExtraText = "android.intent.extra.TEXT";
		const string ExtraStream = "android.intent.extra.STREAM";
		const string ExtraIntent = "android.intent.extra.INTENT";
		const string ExtraTitle = "android.intent.extra.TITLE";

		// Fields of the last intent given to startActivity (a chooser is unwrapped): title, action, type, text, stream.
		public static Dictionary<string, string> LastStartedActivity { get; private set; }

		static AndroidJavaObject currentActivity;

		readonly string className;
		readonly bool isClass;
		string action, type, path;
		readonly Dictionary<string, object> extras = new Dictionary<string, object>();

		public AndroidJavaObject(string className, params object[] args) {
			this.className = className;
			if (className == Intent && args.Length == 0) return;
			if (className == JavaFile && args.Length == 1 && args[0] is string) {
				path = (string)args[0];
				return;
			}
			// Only a new Intent with no arguments and a new java.io.File from one string are built
			// here; any other class or argument list throws NotSupportedException, where Unity
			// would create the Java object.
			throw new NotSupportedException("Android stand-in: new " + className + " with " + args.Length + " argument(s)");
		}

		private protected AndroidJavaObject(bool isClass, string className) {
			this.className = className;
			this.isClass = isClass;
			if (isClass && className != Intent && className != Uri && className != UnityPlayer) {
				throw new NotSupportedException("Android stand-in: class " + className);
			}
		}

		public T Call<T>(string method, params object[] args) {
			return Result<T>(method, Invoke(method, args));
		}

		public void Call(string method, params object[] args) {
			Invoke(method, args);
		}

		public T GetStatic<T>(string field) {
			object value;
			if (className == Intent && field == "ACTION_SEND") value = ActionSend;
			else if (className == Intent && field == "EXTRA_TEXT") value = ExtraText;
			else if (className == Intent && field == "EXTRA_STREAM") value = ExtraStream;
			else if (className == UnityPlayer && field == "currentActivity") value = currentActivity ?? (currentActivity = new AndroidJavaObject(false, Activity));
			else throw new NotSupportedException("Android stand-in: static field " + className + "." + field);
			return Result<T>(field, value);
		}

		public T CallStatic<T>(string method, params object[] args) {
			object value;
			if (className == Intent && method == "createChooser" && args.Length == 2) {
				AndroidJavaObject chooser = new AndroidJavaObject(false, Intent) { action = ActionChooser };
				chooser.extras[ExtraIntent] = args[0];
				chooser.extras[ExtraTitle] = args[1];
				value = chooser;
			} else if (className == Uri && method == "fromFile" && args.Length == 1 && args[0] is AndroidJavaObject file && file.className == JavaFile) {
				value = new AndroidJavaObject(false, Uri) { path = "file://" + file.path };
			} else {
				throw new NotSupportedException("Android stand-in: static method " + className + "." + method);
			}
			return Result<T>(method, value);
		}

		public override string ToString() {
			return path ?? className;
		}

		object Invoke(string method, object[] args) {
			if (isClass) throw new NotSupportedException("Android stand-in: method " + className + "." + method + " called on the class");
			if (className == Intent && method == "setAction" && args.Length == 1) {
				action = (string)args[0];
				return this;
			}
			if (className == Intent && method == "setType" && args.Length == 1) {
				type = (string)args[0];
				return this;
			}
			if (className == Intent && method == "putExtra" && args.Length == 2) {
				extras[(string)args[0]] = args[1];
				return this;
			}
			if (className == JavaFile && method == "exists" && args.Length == 0) {
				return System.IO.File.Exists(path);
			}
			if (className == Activity && method == "startActivity" && args.Length == 1 && args[0] is AndroidJavaObject intent && intent.className == Intent) {
				StartActivity(intent);
				return null;
			}
			// Any other method throws NotSupportedException in this stub, where Unity passes every
			// call on to Java and fails only if Java has no such method.
			throw new NotSupportedException("Android stand-in: method " + className + "." + method + " with " + args.Length + " argument(s)");
		}

		static void StartActivity(AndroidJavaObject intent) {
			string title = null;
			if (intent.action == ActionChooser) {
				title = Extra(intent, ExtraTitle);
				intent = (AndroidJavaObject)intent.extras[ExtraIntent];
			}
			LastStartedActivity = new Dictionary<string, string> {
				{ "title", title },
				{ "action", intent.action },
				{ "type", intent.type },
				{ "text", Extra(intent, ExtraText) },
				{ "stream", Extra(intent, ExtraStream) }
			};
			string fields = "action=" + intent.action + " type=" + intent.type + " text=\"" + Extra(intent, ExtraText) + "\" stream=" + Extra(intent, ExtraStream);
			Debug.Log(title != null ? "[android] share chooser \"" + title + "\": " + fields : "[android] start activity: " + fields);
		}

		static string Extra(AndroidJavaObject intent, string name) {
			object value;
			return intent.extras.TryGetValue(name, out value) && value != null ? value.ToString() : null;
		}

		static T Result<T>(string name, object value) {
			if (value is T || value == null && !typeof(T).IsValueType) return (T)value;
			throw new InvalidCastException("Android stand-in: " + name + " does not give a " + typeof(T).Name);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject {
		public AndroidJavaClass(string className) : base(true, className) {}
	}
}
