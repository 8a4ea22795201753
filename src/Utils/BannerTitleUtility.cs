/*
 * Restyles a rarity banner Image, and only for Legendary cards. For those cards it swaps in the
 * banner sprite from UIResourceManager and tints the image RGB (1, 0.75, 0). It returns the same
 * Image for any other rarity, unchanged, so calls can be chained.
 */
using SPTESL;
using Pixelplacement;
using UnityEngine;
using UnityEngine.UI;

namespace SolleVel.Utils;

public static class BannerTitleUtility
{
    public static Image UpdateBannerTitle(Image image, CardRarity rarity)
    {
        if (rarity != CardRarity.Legendary) return image;
        
        // overrideSprite replaces the shown sprite while leaving the Image's own sprite field as
        // it was.
        image.overrideSprite = Singleton<UIResourceManager>.Instance.GetTitleBannerSprite(rarity);
        return UpdateBannerColor(image, rarity);
    }

    public static Image UpdateBannerColor(Image image, CardRarity rarity)
    {
        if (rarity != CardRarity.Legendary) return image;
        
        image.color = new Color(1f, 0.75f, 0f, 1f);
        return image;
    }
}
