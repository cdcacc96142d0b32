/*
 * Fills a store menu slot with an optional promo image, the formatted diamond price for the
 * musician or baton gacha, its menu type and the promo label's visibility.
 */
using UnityEngine;
public class GUIStoreMainmenuSlot : GUIStoreMainmenuIcon
{
    public UITexture promoImageTexture;
    public UILabel priceLabel;
    public UILabel promoLabel;

    public void InitSet(GUIStoreMainmenuPanel.MenuType _type, Texture2D _promoImage = null)
    {
        if (_promoImage != null)
        {
            promoImageTexture.mainTexture = _promoImage;
        }

        // Other menu types leave priceLabel as it was.
        if(_type == GUIStoreMainmenuPanel.MenuType.MusicianGacha)
        {
            this.priceLabel.text = DynamicSingleton<DataManager>.Instance.StoreItemDiamondsPrice.ToString("#,0");
        }

        if (_type == GUIStoreMainmenuPanel.MenuType.BatonGacha)
        {
            this.priceLabel.text = DynamicSingleton<DataManager>.Instance.StoreBatonDiamondsPrice.ToString("#,0");
        }

        menu = _type;

        bool isPromotion = !string.IsNullOrEmpty(string.Empty);
        this.promoLabel.gameObject.SetActive(isPromotion);
    }
}
