/*
 * Wraps the Facebook SDK for the game: it initializes and activates the SDK, logs in with profile
 * and friends permissions, keeps the friends list, and remembers a completed connection in
 * PlayerPrefs. Auth hands the access token to callers, and those callers later call AuthComplete
 * to raise the connection events and persist the flag. IsConnected, UserToken and UserID read that
 * persisted flag rather than the SDK's own login state.
 */
using System.Collections.Generic;
using System.Linq;
using Facebook.MiniJSON;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.Scripting;

public class SocialManager : MonoBehaviour
{
    public const string LOGIN_COMPLETE = "FacebookLoginComplete";

    public SocialProfile DefaultUser = new SocialProfile();
    public Sprite DefaultUserPhoto;

    public SocialManager()
    {
        // Starting with an empty array lets GetProfileOrUnknown and other readers run before any
        // friends have loaded.
        Friends = new SocialProfile[0];
    }

    private bool IsLoginCompleted
    {
        get
        {
            // Stored as 1 or 0 under LOGIN_COMPLETE so the value survives restarts; a missing key
            // reads as not completed.
            return PlayerPrefs.GetInt(LOGIN_COMPLETE, 0) == 1;
        }

        set
        {
            PlayerPrefs.SetInt(LOGIN_COMPLETE, value ? 1 : 0);
        }
    }

    public Promise Initialize()
    {
        App.Log(this, "Initialize");
        return InitSDK().Then(
            () =>
            {
                App.Log(this, "SocialManager Initialization complete");
            });
    }

    private Promise InitSDK()
    {
        Promise result = new Promise();
        // If the SDK is already up, it is only activated. Otherwise FB.Init runs, and its callback
        // either fulfills, refreshing friends when a session is already logged in, or rejects when
        // initialization failed.
        if (FB.IsInitialized)
        {
            FB.ActivateApp();
            result.Fulfill();
            return result;
        }

        FB.Init(
            delegate
            {
                if (FB.IsInitialized)
                {
                    FB.ActivateApp();
                    result.Fulfill();
                    if (FB.IsLoggedIn)
                    {
                        RefreshFriends();
                    }
                }
                else
                {
                    result.Reject(new System.Exception("Failed to Initialize the Facebook SDK"));
                }
            });

        return result;
    }

    public Promise Auth()
    {
        Promise result = new Promise();
        string [] authScope = new string[] { "public_profile", "user_friends" };
        FB.LogInWithReadPermissions(authScope, delegate (ILoginResult loginResult)
        {
            // Success is judged by FB.IsLoggedIn rather than by the result object. The rejection
            // carries the login result so callers can tell a cancelled login from an error.
            if (FB.IsLoggedIn)
            {
                RefreshFriends();
                result.Fulfill(loginResult.AccessToken.TokenString);
            }
            else
            {
                result.Reject(new SocialManagerException(loginResult));
            }
        });
        return result;
    }

    public void AuthComplete(bool isNewbie)
    {
        App.OnFacebookConnected.Invoke(isNewbie);
        App.OnSocialConnected.Invoke();
        IsLoginCompleted = true;
    }

    private Promise RefreshFriends()
    {
        App.Log(this, "RefreshFriends");
        FB.API("me/friends", HttpMethod.GET, delegate (IGraphResult result)
        {
            string json = result.RawResult;
            // Expects a JSON object whose data array holds friend entries. Each entry is parsed
            // into a SocialProfile, which also starts its picture download, and the whole array
            // replaces Friends.
            Dictionary<string, object> obj = (Dictionary<string, object>)Json.Deserialize(json);
            List<object> data = (List<object>)obj["data"];
            Friends = data.Select(SocialProfile.ParseFacebookJSON).ToArray();
        });
        return null;
    }

    public SocialProfile GetProfileOrUnknown(string userId)
    {
        // Unknown IDs, including lookups made before friends load, return the shared DefaultUser
        // instance.
        return Friends.FirstOrDefault(x => x.ID == userId) ?? DefaultUser;
    }

    public bool IsSupported
    {
        get
        {
            return FB.IsInitialized;
        }
    }

    public bool IsConnected
    {
        get
        {
            return IsLoginCompleted;
        }
    }

    public string UserToken
    {
        get
        {
            // Returns null when not connected or the SDK has no current token.
            return IsConnected && AccessToken.CurrentAccessToken != null ? AccessToken.CurrentAccessToken.TokenString : null;
        }
    }

    public string UserID
    {
        get
        {  return IsConnected && AccessToken.CurrentAccessToken != null ? AccessToken.CurrentAccessToken.UserId : null; }
    }

    public SocialProfile[] Friends
    {
        get;
        private set;
    }
}
