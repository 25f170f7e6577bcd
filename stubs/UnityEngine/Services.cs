// Stand-in for the Unity engine's services: the ad service (UnityEngine.Advertisements), sign-in and achievements
// (Social) and the phone's Java bridge (AndroidJavaClass/AndroidJavaObject). Plain: each prints what it is asked.
using System;
using System.Linq;

namespace UnityEngine.Advertisements
{
	public static class Advertisement
	{
		public static bool isInitialized { get; private set; }
		public static void Initialize(string gameId, bool testMode = false) { isInitialized = true; }
		/// <summary>
		/// The service counts as ready as soon as Initialize has run, with no ad to load, and Show
		/// only prints; the real service reports ready only once an ad has loaded.
		/// </summary>
		public static bool IsReady() { return isInitialized; }
		public static void Show() { Console.WriteLine("[ad] shown"); }
	}
}

namespace UnityEngine
{
	public interface ILocalUser
	{
		bool authenticated { get; }
		string userName { get; }
		void Authenticate(Action<bool> callback);
	}

	public static class Social
	{
		class LocalUser : ILocalUser
		{
			public bool authenticated { get; private set; }
			public string userName { get { return "LocalUser"; } }
			/// <summary>
			/// Sign-in here always succeeds at once and needs no account.
			/// </summary>
			public void Authenticate(Action<bool> callback) { authenticated = true; Console.WriteLine("[social] signed in"); callback(true); }
		}

		public static ILocalUser localUser { get; } = new LocalUser();
		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			Console.WriteLine("[social] achievement " + achievementID + " " + progress);
			callback(localUser.authenticated);
		}
		public static void ShowAchievementsUI() { Console.WriteLine("[social] achievements shown"); }
	}

	/// <summary>The Java bridge: prints each call it gets and hands back a new object for each object result.</summary>
	public class AndroidJavaObject
	{
		protected readonly string className;
		public AndroidJavaObject(string className, params object[] args) { this.className = className; }
		static string Args(object[] args) { return string.Join(", ", args.Select(a => a is AndroidJavaObject o ? o.className : "" + a)); }
		protected T Answer<T>(string what, object[] args)
		{
			Console.WriteLine("[android] " + className + "." + what + "(" + Args(args) + ")");
			if (typeof(T) == typeof(string)) return (T)(object)(className + "." + what);
			if (typeof(AndroidJavaObject).IsAssignableFrom(typeof(T))) return (T)(object)new AndroidJavaObject(className + "." + what);
			return default(T);
		}
		public void Call(string methodName, params object[] args) { Answer<object>(methodName, args); }
		public T Call<T>(string methodName, params object[] args) { return Answer<T>(methodName, args); }
		public T CallStatic<T>(string methodName, params object[] args) { return Answer<T>(methodName, args); }
		public T GetStatic<T>(string fieldName) { return Answer<T>(fieldName, new object[0]); }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
