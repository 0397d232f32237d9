// Stand-in for the MRGS SDK (MRGS, MRGS.MRGSGDPR): users, bank, metrics and tracker only log what
// they are given; the GDPR agreement answers accepted through the delegate on a later frame and
// is remembered in PlayerPrefs as the device would.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;

namespace MRGS
{
	public interface IMRGSServerDataDelegate
	{
		void loadServerDataDidFinished(string jsonString);
	}

	public class MRGService
	{
		static readonly MRGService instance = new MRGService();
		public static MRGService getInstance() { return instance; }
		public void init(IMRGSServerDataDelegate serverDataDelegate, string appId, string secret) { Debug.Log("[MRGS] init " + appId); }
		public void onStart() { }
		public void onStop() { }
	}

	public class MRGSUser
	{
		public string UserId { get; internal set; }
	}

	public class MRGSUsers
	{
		static readonly MRGSUsers instance = new MRGSUsers();
		readonly List<MRGSUser> users = new List<MRGSUser>();
		public static MRGSUsers getInstance() { return instance; }
		public List<MRGSUser> getAllUsers() { return users.ToList(); }

		public void registerUserWithId(string userId)
		{
			Debug.Log("[MRGS] registerUserWithId " + userId);
			if (users.All(x => x.UserId != userId)) users.Add(new MRGSUser { UserId = userId });
		}

		public bool authorizeUserWithId(string userId)
		{
			Debug.Log("[MRGS] authorizeUserWithId " + userId);
			return true;
		}
	}

	public class MRGSBank
	{
		static readonly MRGSBank instance = new MRGSBank();
		public static MRGSBank getInstance() { return instance; }
		public void sendPaymentInfo(string info, string signature) { Debug.Log("[MRGS] sendPaymentInfo " + info); }
	}

	public class MRGSMetrics
	{
		static readonly MRGSMetrics instance = new MRGSMetrics();
		public static MRGSMetrics getInstance() { return instance; }
	}

	public class MRGSMyTracker
	{
		static readonly MRGSMyTracker instance = new MRGSMyTracker();
		public static MRGSMyTracker getInstance() { return instance; }
		public void trackEvent(string name, Dictionary<string, string> eventParams) { Debug.Log("[MRGS] trackEvent " + name); }
	}
}

namespace MRGS.MRGSGDPR
{
	public interface IMRGSGDPRDelegate
	{
		void onUserHasAcceptedGDPR(bool withAdvertising);
		void onGDPRError();
	}

	public class MRGSGDPR
	{
		const string AGREED = "MRGSGDPR.Agreed";
		static readonly MRGSGDPR instance = new MRGSGDPR();
		public static MRGSGDPR getInstance() { return instance; }
		public IMRGSGDPRDelegate Delegate { get; set; }
		public void onlyForEU(bool onlyEU) { }
		public bool isUserAgreedWithAgreement() { return PlayerPrefs.GetInt(AGREED, 0) == 1; }
		public void showDefaultAgreement(string appId) { Accept(); }
		public void showAgreementFromFile(string appId, string fileName) { Accept(); }

		/// <summary>
		/// No dialog appears: a later frame answers accepted with advertising and saves that in
		/// PlayerPrefs, where the SDK would wait for the user's choice; onGDPRError is never called
		/// here.
		/// </summary>
		void Accept()
		{
			Debug.Log("[MRGS] GDPR agreement shown, answered accepted");
			SdkLater.Next(() =>
			{
				PlayerPrefs.SetInt(AGREED, 1);
				if (Delegate != null) Delegate.onUserHasAcceptedGDPR(true);
			});
		}
	}
}
