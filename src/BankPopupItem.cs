/*
 * Single bank product entry. LoadProduct looks up an AppProduct by ID in App.Data.Products, and
 * the Product setter redraws through UpdateView, which subclasses extend. OnClick sends the
 * product to BankPopup.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;
using UnityEngine.Purchasing;
using TMPro;

public class BankPopupItem : MonoBehaviour
{
	[HeaderAttribute("View")]
	[SerializeField] PopupHeader	    m_CoinsText;
	[SerializeField] TextMeshProUGUI    m_CostText;

	[HeaderAttribute("Parametrs")]
	[SpaceAttribute(10)]
	[SerializeField]	[DisableInEditorModeAttribute][DisableInPlayModeAttribute]
	AppProduct						    m_Product;
	public AppProduct Product
	{
		get { return m_Product; }
		set
		{
			m_Product = value;
			// Every assignment redraws the item, so LoadProduct also refreshes the view.
			UpdateView();
		}
	}

	public void UpdateProduct()
	{
		// Needs Product to be set already, because its ID is used to reload a fresh copy from the
		// data.
		LoadProduct(Product.ID);
	}

	[ButtonAttribute]
	public virtual void LoadProduct(string productId)
	{
		// First throws if no product has this ID.
		Product = App.Data.Products.First(x => x.ID == productId);
	}

	[ButtonAttribute]
	public virtual void UpdateView()
	{
		// The GameObject is renamed to the product ID, so the hierarchy shows which product each
		// item holds.
		name = Product.ID;

        Quantity coin = Product.Items.FirstOrDefault(x => x.ID == "Coin");
        if (coin != null && m_CoinsText != null)
            m_CoinsText.Text = FormatUtil.GetLocalizedCoinAmount(coin.Amount);

		if (m_CostText != null)
        {
            var price = FormatUtil.GetLocalizedProductCost(Product);
            // An empty localized price shows the text "XXX YYY" instead.
            m_CostText.text = !string.IsNullOrEmpty(price) ? price : "XXX YYY";
        }
    }

	public void OnClick()
	{
		if (Product == null)
			return;
		// The cost text's world position becomes the start point of the coin flight in BankPopup.
		App.UI.Get<BankPopup>().OnProductClick(Product, m_CostText.transform.position);
	}
}
