using System.Linq;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using Xunit;

/// <summary>J11 upgrades and unlocks, J12 the coin shop and the ad button.</summary>
public class ShopTests : UiTest
{
    const string Slots = "Character Info/Scroll View/Viewport/Content/Upgrade";

    static CharInfoHandler Info() { return GameObject.Find("Character Info").GetComponent<CharInfoHandler>(); }

    static bool Hit(string category, string action, long value)
    {
        return GameObject.Find("GAv4").GetComponent<GoogleAnalyticsV4>().LoggedEvents.Any(e => e.GetEventCategory() == category && e.GetEventAction() == action && e.GetEventValue() == value);
    }

    [Fact]
    public void UpgradesAndAnUnlockCostTheirPriceWhenAffordableAndAreSaved()
    {
        SaveManager.Instance.AddCoins(1000);
        InScene("UpgradeScreen");
        CharacterScreen(true);
        Assert.Equal("50", TextAt(Slots + "3/BuyUpgrade/Text"));
        Info().DoUpgradeUnitSlot(3);
        Assert.Equal("000950", TextAt("Canvas/UICoins/Coins"));
        Assert.Equal("150", TextAt(Slots + "3/BuyUpgrade/Text"));
        Assert.True(Hit("ShopBuy", "Ehdi", 50));
        // A unique upgrade is bought once, at its own price.
        Info().DoUpgradeUnitSlot(0);
        Assert.Equal("MAX", TextAt(Slots + "0/BuyUpgrade/Max"));
        Assert.False(GameObject.Find(Slots + "0/BuyUpgrade").GetComponent<Button>().interactable);
        // Short of coins the shop would open; the demo has none, and nothing is bought.
        Info().DoUpgradeUnitSlot(1);
        Assert.Equal(0, SaveManager.Instance.GetUpgradeForUnit(0, 1));
        Assert.Null(GameObject.Find("PopupShop(Clone)"));
        Restart();
        Assert.Equal(200, SaveManager.Instance.GetCoins());
        Assert.Equal(1, SaveManager.Instance.GetUpgradeForUnit(0, 0));

        // The demo's reset: upgrades cleared, 2000 coins, the alien still unlocked.
        Info().ResetUpgrades();
        Assert.Equal(2000, SaveManager.Instance.GetCoins());
        Assert.Equal(0, SaveManager.Instance.GetUpgradeForUnit(0, 3));
        Assert.Equal("002000", TextAt("Canvas/UICoins/Coins"));
        Assert.Equal("50", TextAt(Slots + "3/BuyUpgrade/Text"));
        Assert.True(GameObject.Find(Slots + "0/BuyUpgrade").GetComponent<Button>().interactable);
        // Another alien's upgrade list starts at the top.
        ScrollRect scroll = GameObject.Find("Character Info/Scroll View").GetComponent<ScrollRect>();
        scroll.GetComponent<ScrollFilmLayer>().snapNext(4);
        EngineHost.Run(0.5f);
        Assert.True(scroll.verticalNormalizedPosition < 0.5f);
        Scroller().ButtonSelect(2);
        EngineHost.Run(0.5f);
        Assert.Equal(1f, scroll.verticalNormalizedPosition, 2);

        Assert.Equal("UNLOCK?", TextAt(Slots + "3/BuyUpgrade/Max"));
        Info().DoUpgradeUnitSlot(3);
        EngineHost.Step(0.01f);
        GameObject.Find("CanvasTransition").GetComponentInChildren<PopupConfirmHandler>().OnConfirm();
        EngineHost.Run(0.2f);
        Assert.True(SaveManager.Instance.GetUnitUnlocked(2));
        Assert.Equal(1500, SaveManager.Instance.GetCoins());
        Assert.Equal(1000, SaveManager.Instance.GetAlienPrice());
        Assert.NotNull(GameObject.Find("Character Info/Image/PlayButton"));
        Assert.Null(Box(2).Find("?"));
        Assert.Empty(EngineHost.Exceptions);
    }

    /// <summary>The scroller's Start, selecting the remembered alien, runs before the upgrade list's.</summary>
    [Fact]
    public void TheUpgradeListFillsForARememberedAlienWhenTheScrollerStartsFirst()
    {
        InScene("UpgradeScreen");
        CharacterScreen(true, 2);
        foreach (SaveManager.UpgradeData u in SaveManager.Instance.CharData[2].upgrades)
            Assert.Equal(u.name, TextAt(Slots + u.index + "/Name"));
        Assert.Equal("UNLOCK?", TextAt(Slots + "3/BuyUpgrade/Max"));
        Assert.Empty(EngineHost.Exceptions);
    }

    /// <summary>The demo never opens the shop; here the popup is made as BuyCoins makes it past its gate.</summary>
    [Fact]
    public void TheCoinShopGivesAHundredCoinsForAnAdAndEachPackItsCoins()
    {
        MenuScene();
        Wake();
        GameObject.Find("Main Camera").GetComponent<UISceneHandler>().BuyCoins();
        Assert.Null(GameObject.Find("PopupShop(Clone)"));
        GameObject shop = (GameObject)Object.Instantiate(Resources.Load("UI/Popup/PopupShop"));
        EngineHost.Step(0.01f);
        Assert.Equal("No\nads", shop.transform.Find("Image/GameObject/Ads/Text").GetComponent<Text>().text);

        shop.GetComponent<PopupShopHandler>().OnBuyPack2();
        Assert.Equal("012000", TextAt("Canvas/UICoins/Coins"));
        Assert.True(Hit("IAPBuy", "IAPPack2", 12000));
        AdHandlerUnityAds.Initialize();
        Advertisement.SetReadyForTest("rewardedVideo", ShowResult.Finished);
        shop.GetComponent<PopupShopHandler>().OnWatch();
        Assert.Equal("012100", shop.transform.Find("Image/Coins").GetComponent<Text>().text);
        Assert.True(Hit("CoinsFromGame", "Ads", 100));
        shop.GetComponent<PopupShopHandler>().OnCancel();
        EngineHost.Run(0.2f);
        Assert.True(shop == null);

        // The menu's ad button hides without a video; with one it pays 100 coins, once.
        GameObject none = new GameObject("AdButton", typeof(AppAds), typeof(AdButtonHandler));
        EngineHost.Step(0.01f);
        Assert.False(none.activeSelf);
        RewardBasedVideoAd.SetReadyForTest(true);
        GameObject button = new GameObject("AdButton", typeof(AppAds), typeof(AdButtonHandler));
        EngineHost.Step(0.01f);
        button.GetComponent<AdButtonHandler>().OnWatch();
        Assert.Equal("012200", TextAt("Canvas/UICoins/Coins"));
        Assert.False(button.activeSelf);

        // Every AppAds hears the SDK's one reward event; the next video pays only the shop.
        shop = (GameObject)Object.Instantiate(Resources.Load("UI/Popup/PopupShop"));
        EngineHost.Step(0.01f);
        RewardBasedVideoAd.SetReadyForTest(true);
        shop.GetComponent<PopupShopHandler>().OnWatch();
        Assert.Equal("012300", shop.transform.Find("Image/Coins").GetComponent<Text>().text);
        Assert.Empty(EngineHost.Exceptions);
    }
}
