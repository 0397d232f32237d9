/*
 * Decides which data-driven condition, if any, currently holds for an offer or an ad placement. A
 * condition is a list of terms, and every term must hold. Each term reads one live game value by
 * name and compares it with a fixed number using a named operator. Conditions are tried in list
 * order, and the first that holds wins: its ID is returned, or null when none holds. For ads, a
 * matching condition can still be dropped by a percent roll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class ConditionManager : MonoBehaviour
{
    /// <summary>
    /// Logs every condition and term of the offer, then returns the first holding condition's ID or
    /// null. offer.Conditions must be non-null because its Count is read first.
    /// </summary>
    public string Check(Database.Offer offer)
    {
        App.Log(this, "Start check offer with id '{0}' with conditions count : {1}", offer.ID, offer.Conditions.Count);
        foreach (Database.Condition cond in offer.Conditions)
        {
            App.Log(this, "Condition ID {0}", cond.ID);
            foreach (Database.Condition.Term t in cond.Terms)
            {
                App.Log(this, "Term : {0} <{1}> {2}", t.Param, t.Operator, t.Value);
            }
        }
        return Check(offer.Conditions);
    }

    public string Check(Database.Advertise ad)
    {
        // The method group binds to the bool Check(Condition) overload, so the first condition
        // whose terms all hold is taken and later ones are never evaluated.
        var cond = ad.Conditions
            .FirstOrDefault(Check);

        if (cond != null)
        {
            // A chance of zero or less always returns the ID. Otherwise Random.Range(0, 100) gives
            // an int from 0 to 99, so a chance of 30 passes on 0–29, 30 times in 100, and a chance
            // of 100 or more always passes.
            return cond.Сhance <= 0
                ? cond.ID
                : Random.Range(0, 100) < cond.Сhance
                    ? cond.ID
                    : null;
        }

        return null;
    }

    public string Check(IEnumerable<Database.Condition> conditions)
    {
        var cond = conditions.FirstOrDefault(Check);
        if (cond != null)
        {
            App.Log(this, "Checking is over : SUCCSESS");
            return cond.ID;
        }
        else
        {
            App.Log(this, "Checking is over : FAIL");
            return null;
        }
    }

    /// <summary>
    /// All returns true for an empty term list, so a condition with no terms holds. An unknown
    /// parameter or operator throws during a term check; the exception is logged here and the
    /// condition counts as not holding.
    /// </summary>
    public bool Check(Database.Condition condition)
    {
        try
        {
            App.Log(this, "Start check condition id : '{0}'", condition.ID);
            return condition.Terms.All(x => Check(x));
        }
        catch (Exception ex)
        {
            App.LogException(App.AdManager,ex);
            return false;
        }
    }

    private bool Check(Database.Condition.Term term)
    {
        float arg1 = GetParam(term.Param);
        bool result = Op(term.Operator, arg1, term.Value);
        App.Log(this, "Check term {0}: {1} <{2}> {3} ({4})", term.Param, arg1, term.Operator, term.Value, result);
        return result;
    }

    /// <summary>
    /// Equality is an exact float comparison. An operator string that matches no R constant throws
    /// NotImplementedException.
    /// </summary>
    static bool Op(string op, float arg1, float arg2)
    {
        switch (op)
        {
            case R.equal: return arg1 == arg2;
            case R.greater: return arg1 > arg2;
            case R.greaterOrEqual: return arg1 >= arg2;
            case R.less: return arg1 < arg2;
            case R.lessOrEqual: return arg1 <= arg2;
        }

        throw new NotImplementedException(op);
    }

    /// <summary>
    /// Maps a term's parameter name to a game value read fresh on every call. An unknown name
    /// throws ArgumentException.
    /// </summary>
    static float GetParam(string key)
    {
        switch(key)
        {
            case R.progress: return App.User.Progress;
            case R.losecount: return App.User.Attempt;
            case R.losestreak: return App.User.AttemptBySession;
            case R.coinsAmout: return App.User.NumCoins;
            case R.lifeAmout: return App.User.NumLifes;
            case R.totalpaid: return App.ServerManager.Session.PayUSD;
            case R.sessioncount: return App.TrackManager.GetSessionNumber();
            case R.sessionLenght: return (int)App.TrackManager.GetSessionLength();
            case R.goalsRemaining: 
	            var goals = App.LevelManager.GetTargetRest().Where(x => x.type != BoardObjectType.Rune);
        		return goals.Sum(x => x.amount);
            case R.mouse:
                var mice = App.LevelManager.GetTargetRest()
                    .Where(x => x.type == BoardObjectType.Rune)
                    .Select(x => x.amount);
            	// The amount of the first remaining rune target, or 0 when there is none.
            	return mice.FirstOrDefault();
          
            case R.boostesOnBoard: return App.LevelManager.Board.Objects
                    .Where(x => x.Cell != null && x.Cell.InActiveArea)
                    .Where(x => x.State == BoardObjectState.Idle)
                    .Where(x => x.IsActivable)
                    .Count();
	
        }
        throw new ArgumentException("Term Param '" + key + "' not found");
    }

    /// <summary>
    /// The Param and Operator strings in the data must equal these values exactly, spelling
    /// included, or the switches find no match.
    /// </summary>
    static class R
    {
        public const string equal = "equal";
        public const string greater = "greater";
        public const string greaterOrEqual = "greaterOrEqual";
        public const string less = "less";
        public const string lessOrEqual = "lessOrEqual";

        public const string progress = "progress";
        public const string losecount = "losecount";
        public const string losestreak = "losestreak";
        public const string sessioncount = "sessioncount";
        public const string sessionLenght = "sessionLenght";
        public const string totalpaid = "totalpaid";
        public const string coinsAmout = "coinsAmout";
        public const string lifeAmout = "lifeAmout";
        public const string boostesOnBoard = "boostesOnBoard";
        public const string goalsRemaining = "goalsRemaining";
        public const string mouse = "mouse";
    }
}
