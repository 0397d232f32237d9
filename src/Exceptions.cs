/*
 * Exception types that carry failure details through promise rejections: a server validation code
 * together with the consumable it concerns, the HTTP response code from a connectivity check, and
 * a store purchase failure reason.
 */
using System;
using UnityEngine.Purchasing;

public class ValidateException : Exception
{
	public PurchaseManager.Consumable Product { get; private set; }
	public int Code { get; private set; }

	public ValidateException(PurchaseManager.Consumable product, int code, string message) : base(message)
	{
		Product = product;
		Code = code;
	}
}

public class InternetException : Exception
{
	public InternetException(long responseCode) : base("Fail Internet Connection: " + responseCode)
	{

	}
}

public class PurchaseException : Exception
{
	public PurchaseFailureReason Reason { get; private set; }

	public PurchaseException(PurchaseFailureReason reason) : base("PurchaseException Reason:" + reason)
	{
		Reason = reason;
	}
}
