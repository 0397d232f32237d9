/*
 * Connects the player's Facebook account to the game server while a lock panel is shown: it checks
 * internet access, authenticates with the server and then Facebook, posts the Facebook token,
 * copies payment and stat fields into the session and merges the returned progress into the user.
 * Failures show an error popup unless the login was cancelled, and the final outcome is forwarded
 * to the task's own promise.
 */
using System.Collections;
using Facebook.Unity;

public class FacebookConnectTask : AppTask
{
    public override IEnumerator Run()
    {
        App.Log(this, "Begin");

        yield return App.UI.Get<LockPanel>().Open(
            App.ServerManager.HasInternet()
                .Then(() => App.ServerManager.Auth())
                .Then(() => App.SocialManager.Auth())
                .Then((string userToken) => App.ServerManager.PostFacebookConnect(userToken)))
            .Then((ServerManager.ResponseFacebookConnect response) =>
            {
                var session = App.ServerManager.Session;
                session.StatID = response.data.stat_id;
                session.PayCount = response.data.pay_count;
                session.PayTimestamp = response.data.last_pay;
                session.PayUSD = response.data.total_amount;

                return App.Do(new MergeTask(App.User, response.data.user_progress))
                    .Then(() =>
                    {
                        App.SocialManager.AuthComplete(response.data.newbie);
                    });
            })
            .Catch(e =>
            {
                // Each branch rethrows so the chain stays rejected and the final Then routes to
                // Promise.Reject. A SocialManagerException whose login was not cancelled falls
                // through to the unknown-error popup.
                if (e is InternetException)
                {
                    App.UI.Get<ErrorPopup>().Open(ErrorPopupType.WiFi, ErrorPopupButton.Cancel);
                    throw e;
                }

                if (e is SocialManagerException)
                {
                    SocialManagerException sme = (SocialManagerException)e;
                    bool isCancelled = sme.Result.Cancelled;

                    if (isCancelled)
                    {
                        throw e;
                    }
                }

                App.UI.Get<ErrorPopup>().Open(ErrorPopupType.Unknown, ErrorPopupButton.Cancel);
                throw e;
            })
            .Then(Promise.Fulfill, Promise.Reject);
    }
}
