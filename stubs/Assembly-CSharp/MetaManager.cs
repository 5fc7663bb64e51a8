// Stands in for the game's save manager and its upgrade shop. The save is plain text under
// Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public class MetaManager : MonoBehaviour
{
    public ShopButton[] shopButtons;
    public CoinFlip coinFlip;

    public static string SavePath { get { return Path.Combine(Application.persistentDataPath, "unfairflips.sav"); } }

    public void SaveGame()
    {
        var levels = new List<string>();
        foreach (ShopButton b in shopButtons) levels.Add(b.GetShopLevel().ToString());
        File.WriteAllLines(SavePath, new[]
        {
            "money=" + coinFlip.playerMoney.moneyInCents,
            "streak=" + coinFlip.GetHeadsStreak(),
            "flips=" + coinFlip.GetNumFlips(),
            "levels=" + string.Join(",", levels.ToArray()),
        });
    }

    // Called when the scene is built: a new game, then the save over it when there is one.
    internal void LoadGame()
    {
        ResetGame();
        if (!File.Exists(SavePath)) return;
        int streak = 0, flips = 0;
        foreach (string line in File.ReadAllLines(SavePath))
        {
            string[] kv = line.Split('=');
            if (kv[0] == "money") coinFlip.playerMoney.moneyInCents = long.Parse(kv[1]);
            else if (kv[0] == "streak") streak = int.Parse(kv[1]);
            else if (kv[0] == "flips") flips = int.Parse(kv[1]);
            else if (kv[0] == "levels")
            {
                string[] levels = kv[1].Split(',');
                for (int i = 0; i < levels.Length && i < shopButtons.Length; i++)
                    shopButtons[i].upgradeLevel = int.Parse(levels[i]);
            }
        }
        coinFlip.SetCounters(streak, flips);
        foreach (ShopButton b in shopButtons) b.Apply();
    }

    public void ResetGame()
    {
        coinFlip.playerMoney.moneyInCents = 0;
        coinFlip.SetCounters(0, 0);
        foreach (ShopButton b in shopButtons)
        {
            b.upgradeLevel = 0;
            b.Apply();
        }
    }

    // Not inlined, so that a Harmony patch on it is reached from CoinFlip.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void WipeGame()
    {
        ResetGame();
        if (File.Exists(SavePath)) File.Delete(SavePath);
    }
}

public enum UpgradeType { HeadsChance, FlipWorth, ComboMultiplier, FlipSpeed }

public class ShopButton : MonoBehaviour
{
    public int[] costs;
    public int upgradeLevel;
    public UpgradeType upgradeType;
    public string purchaseText;
    public string allOutText = "<color=#FFD700>ALL OUT</color> of this one";
    public CoinFlip coinFlip;

    private Button button;

    private void Awake()
    {
        button = gameObject.AddComponent<Button>();
        button.onClick.AddListener(Buy);
    }

    public int GetShopLevel() { return upgradeLevel; }

    public void Buy()
    {
        if (upgradeLevel >= costs.Length || coinFlip.playerMoney.moneyInCents < costs[upgradeLevel]) return;
        coinFlip.playerMoney.moneyInCents -= costs[upgradeLevel];
        upgradeLevel++;
        Apply();
        coinFlip.metaManager.SaveGame();
    }

    // Sets the coin's number from this upgrade's level.
    internal void Apply()
    {
        switch (upgradeType)
        {
            case UpgradeType.HeadsChance: coinFlip.flipHeadsChance = 0.5f + 0.05f * upgradeLevel; break;
            case UpgradeType.FlipWorth: coinFlip.baseFlipWorthInCents = 100 + 50 * upgradeLevel; break;
            case UpgradeType.ComboMultiplier: coinFlip.flipComboMultiplier = 1.5f + 0.25f * upgradeLevel; break;
            case UpgradeType.FlipSpeed: coinFlip.flipDuration = 0.8f * Mathf.Pow(0.8f, upgradeLevel); break;
        }
    }
}
