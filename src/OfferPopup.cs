/*
 * Concrete offer popup using the shared OfferPopupBase behaviour unchanged.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class OfferPopup : OfferPopupBase
{
}
