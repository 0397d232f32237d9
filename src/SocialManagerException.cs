/*
 * Signals a failed Facebook login, carrying the SDK login result and putting its error text in the
 * message.
 */
using System;
using Facebook.Unity;

public class SocialManagerException : Exception
{
    public SocialManagerException(ILoginResult result) : base("Failed to Login: " + result.Error)
    {
        Result = result;
    }

    public ILoginResult Result
    {
        get;
        private set;
    }
}
