// Stand-in for the Discord Game SDK: Discord is not running here, so creating the client throws ResultException(Result.NotRunning).
using System;

namespace Discord
{
	/// <summary>
	/// The Game SDK's Result has many more values than these two.
	/// </summary>
	public enum Result { Ok, NotRunning }

	public enum CreateFlags { Default, NoRequireDiscord }

	public class ResultException : Exception
	{
		public ResultException(Result result) : base("Discord: " + result) { }
	}

	public struct ActivityAssets
	{
		public string LargeImage;
		public string LargeText;
	}

	public struct Activity
	{
		public string State;
		public string Details;
		public ActivityAssets Assets;
	}

	public struct User
	{
		public long Id;
		public string Username;
	}

	public class ActivityManager
	{
		public void RegisterSteam(uint steamId) => throw new ResultException(Result.NotRunning);
		public void UpdateActivity(Activity activity, Action<Result> callback) => callback(Result.NotRunning);
		public void ClearActivity(Action<Result> callback) => callback(Result.NotRunning);
	}

	public class UserManager
	{
		public event Action OnCurrentUserUpdate;

		public User GetCurrentUser() => throw new ResultException(Result.NotRunning);
	}

	public class Discord : IDisposable
	{
		public Discord(long clientId, ulong flags) => throw new ResultException(Result.NotRunning);

		public ActivityManager GetActivityManager() => throw new ResultException(Result.NotRunning);
		public UserManager GetUserManager() => throw new ResultException(Result.NotRunning);
		public void RunCallbacks() => throw new ResultException(Result.NotRunning);
		/// <summary>
		/// Empty here; the SDK's Dispose releases its native client.
		/// </summary>
		public void Dispose() { }
	}
}
