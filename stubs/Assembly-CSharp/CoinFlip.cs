// Stands in for the game's coin: the flip, its landing, the payout, the streak and the ending.
// The game is not rebuilt; this plays it plainly enough for the mod's jobs to run.
using System.Runtime.CompilerServices;
using UnityEngine;

public class CoinFlip : MonoBehaviour
{
    // Set from the upgrade levels by ShopButton.Apply when the scene loads.
    public float flipHeadsChance;
    public int baseFlipWorthInCents;
    public float flipComboMultiplier;
    public float flipDuration;
    public bool flippedThisSession;
    public MetaManager metaManager;
    public PlayerMoney playerMoney;
    public PanelManager panelManager;
    public MessageManager messageManager;

    private bool isFlipping;
    private bool prevWasHeads;
    // Never set here; the mod reads both by reflection.
#pragma warning disable 0649, 0169
    private bool flipBlocked;
    private int currentCoin;
#pragma warning restore 0649, 0169
    private int headsComboNum;
    private int numFlips;

    private bool landsHeads;
    private float landsAt;

    public int GetHeadsStreak() { return headsComboNum; }
    public int GetNumFlips() { return numFlips; }

    // The counters go to the save and come back from it.
    internal void SetCounters(int streak, int flips)
    {
        headsComboNum = streak;
        numFlips = flips;
    }

    // The result is decided at once; the coin lands flipDuration later.
    public void DoFlip()
    {
        if (isFlipping || flipBlocked || panelManager.GetCurrentArrangement() >= 4) return;
        numFlips++;
        landsHeads = Random.value < flipHeadsChance;
        headsComboNum = landsHeads ? headsComboNum + 1 : 0;
        isFlipping = true;
        flippedThisSession = true;
        landsAt = Time.time + flipDuration;
        if (numFlips == 1) UnlockCheevo("FIRST_FLIP");
    }

    private void Update()
    {
        // Space is the game's own flip key.
        if (Input.GetKeyDown(KeyCode.Space)) DoFlip();
        if (isFlipping && Time.time >= landsAt) Land();
    }

    private void Land()
    {
        isFlipping = false;
        prevWasHeads = landsHeads;
        if (landsHeads)
        {
            playerMoney.moneyInCents += baseFlipWorthInCents
                * Mathf.CeilToInt(Mathf.Pow(flipComboMultiplier, headsComboNum - 1));
            messageManager.ShowMessage("HEADS!");
        }
        else messageManager.ShowMessage("TAILS");

        if (headsComboNum >= 10)
        {
            UnlockCheevo("ENDING_10FLIP");
            panelManager.SetPanelArrangement(4);
            metaManager.WipeGame();
            return;
        }
        if (headsComboNum == 9)
        {
            panelManager.SetPanelArrangement(3);
            messageManager.ShowMessage("<color=#FF0000>ONE MORE</color> HEADS <b>ENDS IT</b>");
        }
        else if (panelManager.GetCurrentArrangement() == 3) panelManager.SetPanelArrangement(0);
        metaManager.SaveGame();
    }

    // Not inlined, so that a Harmony patch on it is reached from Land.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UnlockCheevo(string achieveId)
    {
        messageManager.ShowMessage("<b>Achievement</b> <i>" + achieveId + "</i>");
    }
}
