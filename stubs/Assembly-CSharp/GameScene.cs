// Stands in for the game's scene file: builds the game scene's objects in code, for the engine
// stand-in's SceneManager.LoadScene(GameScene.Name, GameScene.Build).
using UnityEngine;
using UnityEngine.EventSystems;

public static class GameScene
{
    public const string Name = "Game";

    public static void Build()
    {
        var coinObject = new GameObject("Coin");
        CoinFlip coin = coinObject.AddComponent<CoinFlip>();
        coin.metaManager = coinObject.AddComponent<MetaManager>();
        coin.playerMoney = coinObject.AddComponent<PlayerMoney>();
        coin.panelManager = new GameObject("Panels").AddComponent<PanelManager>();
        coin.messageManager = new GameObject("Messages").AddComponent<MessageManager>();

        coin.metaManager.coinFlip = coin;
        coin.metaManager.shopButtons = new[]
        {
            Shop(coin, UpgradeType.HeadsChance, "Heads chance", 300, 800, 2000, 5000, 12000),
            Shop(coin, UpgradeType.FlipWorth, "Flip worth", 250, 600, 1500, 4000),
            Shop(coin, UpgradeType.ComboMultiplier, "Combo multiplier", 500, 1500, 4000),
            Shop(coin, UpgradeType.FlipSpeed, "Flip speed", 200, 500, 1200),
        };

        new GameObject("Audio").AddComponent<AudioButton>();
        QuitButton quit = new GameObject("Quit").AddComponent<QuitButton>();
        quit.messageManager = coin.messageManager;

        // The scene's first selected button, as a Unity event system starts with one.
        new GameObject("EventSystem").AddComponent<EventSystem>().SetSelectedGameObject(quit.gameObject);

        coin.metaManager.LoadGame();
    }

    private static ShopButton Shop(CoinFlip coin, UpgradeType type, string text, params int[] costs)
    {
        ShopButton b = new GameObject(text).AddComponent<ShopButton>();
        b.upgradeType = type;
        b.purchaseText = text;
        b.costs = costs;
        b.coinFlip = coin;
        return b;
    }
}
