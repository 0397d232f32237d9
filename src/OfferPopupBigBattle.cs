/*
 * Offer popup variant reusing OfferPopupBase behaviour with no changes.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class OfferPopupBigBattle : OfferPopupBase
{
}
