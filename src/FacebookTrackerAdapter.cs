/*
 * Forwards game events raised on App as Facebook app events. Initialize subscribes one handler per
 * event. Each handler builds a parameter dictionary and sends it through Track, except real
 * purchases, which go to FB.LogPurchase. Initialize is an iterator, so the subscriptions are only
 * made once a caller enumerates it, for example by running it as a coroutine.
 */
using Facebook.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;

public class FacebookTrackerAdapter : ITrackerAdapter
{
    public IEnumerator Initialize()
    {
        //https://developers.facebook.com/docs/unity/reference/current/FB.LogAppEvent
        //https://developers.facebook.com/docs/unity/reference/current/FB.EventNames
        //https://developers.facebook.com/docs/unity/reference/current/FB.ParameterNames
        App.OnFacebookConnected += f =>
        {
            // The PlayerPrefs key is set before tracking, so registration is reported only while
            // the key is absent; later connections skip it.
            if (!PlayerPrefs.HasKey("fb_mobile_complete_registration"))
            {
                PlayerPrefs.SetInt("fb_mobile_complete_registration", 1);

                var p = new Dictionary<string, object>
                {
                    {"fb_registration_method", "Facebook"},
                };
                // Passing default gives a null valueToSum, so the event carries no amount.
                Track("fb_mobile_complete_registration", default, p);
            }
        };
        App.OnTutorStepEnd += tutorId =>
        {
            var p = new Dictionary<string, object>
            {
                {"fb_content_id", tutorId},
                {"fb_success", 1},
            };
            Track("fb_mobile_tutorial_completion", default, p);
        };
        App.OnLevelWin +=() =>
        {
            var p = new Dictionary<string, object>
            {
                {"fb_level", App.User.Progress},
            };
            Track("fb_mobile_level_achieved", default, p);
        };

        App.OnPurchaseBegin += product =>
        {
            // Sums the Amount of every item whose ID is "Coin"; items Coin 100 and Coin 50 give
            // 150, and no coin items give 0.
            var numCoins = product.Items.Where(x => x.ID == "Coin").Sum(x => x.Amount);
            var p = new Dictionary<string, object>()
            {
                {"fb_content_id", "Coin"},
                {"fb_content_type", "Coin"},
                {"fb_num_items", numCoins},
                {"fb_payment_info_available", product.StoreID.Length > 0 ? 1 : 0},
                {"fb_currency", product.StoreCurrency},
            };
            // StoreCost must parse as a float in the current culture, or float.Parse throws inside
            // this handler and nothing is logged.
            Track("fb_mobile_initiated_checkout", float.Parse(product.StoreCost), p);
        };

        App.OnPurchaseReal += (product, realProduct) =>
        {
            var numCoins = product.Items.Where(x => x.ID == "Coin").Sum(x => x.Amount);

            var p = new Dictionary<string, object>()
            {
                {"fb_num_items", numCoins},
                {"fb_content_type", "Coin"},
                {"fb_content_id", "Coin"},
                {"fb_currency", product.StoreCurrency},
            };

            // This path bypasses Track, so the local log line is written here by hand.
            App.Log(this, "fb_purchase");
            FB.LogPurchase(float.Parse(product.StoreCost), product.StoreCurrency, p);
        };

        App.OnPurchaseFailed += (product, reason) =>
        {
            var numCoins = product.Items.Where(x => x.ID == "Coin").Sum(x => x.Amount);
            var p = new Dictionary<string, object>()
            {
                {"fb_num_items", numCoins},
                {"fb_content_type", "Coin"},
                {"fb_content_id", "Coin"},
                {"fb_currency", product.StoreCurrency},
                {"fb_description", reason}
            };

            Track("fb_purchase_failed", float.Parse(product.StoreCost), p);
        };

        App.OnPurchase += product =>
        {
            var p = new Dictionary<string, object>
            {
                {"fb_level", App.User.Progress},
                {"fb_content_type", product.ID},
            };

            // The product's Coins value is the amount summed, rather than a store price.
            Track("fb_mobile_spent_credits", product.Coins, p);
        };

        yield break;
    }

    /// <summary>
    /// Writes a local log line and then sends the event; a null valueToSum sends the event without
    /// an amount.
    /// </summary>
    void Track(string eventName, float? valueToSum, Dictionary<string, object> eventParams)
    {
        App.Log(this, eventName);
        FB.LogAppEvent(eventName, valueToSum, eventParams);
    }
}
