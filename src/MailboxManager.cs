/*
 * Syncs the player's mailbox with the server and applies mail to the user. Opening the map starts
 * a throttled fetch. Fetched mail is deleted on the server and then appended to the local Mailbox.
 * Accepting mail removes it locally, credits its attachments and may reply with lives. Sending
 * mail records outgoing copies locally and then posts them. Each action runs as an AppTask through
 * App.Do and ends with a SaveTask.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MailboxManager : MonoBehaviour {
	const int	REFRESH_DELAY = 300;
	long		lastRefreshTimestamp;

	public void Initialize () {
		App.OnMapOpened += OnMapOpened;
	}

	void OnMapOpened () {
		// Throttles fetches to one per REFRESH_DELAY: with a last fetch at 1000, opening the map
		// at 1300 does nothing (1300 < 1300 is false) and opening it at 1301 fetches. Since the
		// field starts at 0, the first map open fetches.
		if (lastRefreshTimestamp + REFRESH_DELAY < App.Timestamp) {
			lastRefreshTimestamp = App.Timestamp;
			App.Do(new MailFetchTask());
		}
	}

	public Promise Send (List<SocialProfile> to, string type, List<Quantity> attachment) {
		var task		= new MailSendTask();
		task.Friends	= to;
		task.Type		= type;
		task.Attachments	= attachment;
		return App.Do(task).Then(() => {
			// Only "life" and "life_ask" raise events after a successful send; other types raise
			// none.
			switch (type) {
				case "life":
					App.OnLifesSent.Invoke();
					break;

				case "life_ask":
					App.OnLifesRequested.Invoke();
					break;
			}
		}, null);
	}

	public Promise Accept (List<UserMail> mails) {
		var task	= new MailAcceptTask();
		task.Mails	= mails;
		return App.Do(task);
	}

	class MailFetchTask : AppTask {

		public override IEnumerator Run () {
			App.Log(this, "Begin");

			List<UserMail> mails = null;
			yield return App.ServerManager.PostMailGet().Then((List<UserMail> list) => {
				// An empty list leaves mails null, so nothing is added and no removal call is
				// made.
				if (list.Count == 0)
					return null;

				mails	= list;
				return App.ServerManager.PostMailRemove(
					mails.Select(m => m.mailId).ToArray()
				);
			}, null).Catch(e => {
				// If fetching or the server removal fails, the mail is not added locally. Mail
				// that was not removed is therefore fetched again later rather than duplicated.
				mails	= null;
				App.Log(this, e.Message);
			});

			if (mails != null) {
				App.User.Mailbox.AddRange(mails);
			}

			App.Log(this, "Complete");
			yield return App.Do(new SaveTask());
		}
	}

	class MailAcceptTask : AppTask {
		public List<UserMail>	Mails;

		public override IEnumerator Run () {
			// The whole batch is refused if any mail is outgoing, before anything is credited.
			bool hasOutbox = Mails.Any(x => !x.inbox);
			if (hasOutbox) {
				App.LogException(this, "Can't accept outbox mails");
				yield break;
			}

			var lifeDelta	= 0;
			foreach (var m in Mails) {
				App.User.Mailbox.RemoveAll(x => x.mailId == m.mailId);
				if (m.attachments != null) {
					foreach (var q in m.attachments) {
						App.User.GetItem(q.ID).Amount += q.Amount;
						if (q.ID == "Life") {
							// Lives are totalled across the batch so the event fires once; for
							// example, three mails that each carry Life 1 raise
							// OnLifesReceived(3).
							lifeDelta	+= q.Amount;
						}
					}
				}
			}

			if (lifeDelta != 0) {
				App.OnLifesReceived.Invoke(lifeDelta);
			}

			var isLifeAsk = Mails.Any(x => x.type == "life_ask");
			if (isLifeAsk) {
				// When any mail in the batch is a life request, one life is sent back to each
				// distinct sender in the whole batch. The send task is started without waiting, so
				// the save below does not depend on it.
				var profiles	= Mails.Select(x => App.SocialManager.GetProfileOrUnknown(x.userId)).Distinct();
				App.Do(new MailSendTask {
					Friends		= profiles.ToList(),
					Type		= "life",
					Attachments	= new List<Quantity>() {new Quantity("Life", 1)},
				});
			}

			yield return App.Do(new SaveTask());
		}
	}

	class MailSendTask : AppTask {

		public List<SocialProfile>	Friends;
		public string			Type;
		public List<Quantity>		Attachments;

		public override IEnumerator Run () {
			if (Friends == null || Friends.Count == 0)
				yield break;

			if (string.IsNullOrEmpty(Type))
				yield break;

			// One outgoing copy per friend is added locally before the server call. Every copy
			// shares the same Attachments list, and the copies stay even if the post fails.
			var mails = Friends.Select(x => new UserMail() {
				type		= Type,
				userId		= x.ID,
				attachments	= Attachments,
				timestamp	= App.Timestamp,
				inbox		= false,
			});
			App.User.Mailbox.AddRange(mails);

			yield return App.ServerManager.PostMailSend(
				Friends.Select(x => x.ID).ToArray(),
				Type,
				Attachments
			).Then(
				() => App.Do(new SaveTask()),
				e => App.LogException(this, e)
			);
		}
	}
}
