// Stands in for the game's money, panels and on-screen messages.
using System.Collections.Generic;
using UnityEngine;

public class PlayerMoney : MonoBehaviour
{
    public long moneyInCents;
}

public class PanelManager : MonoBehaviour
{
    private int currentArrangement;

    public int GetCurrentArrangement() { return currentArrangement; }
    public void SetPanelArrangement(int arrangement) { currentArrangement = arrangement; }
}

public class MessageManager : MonoBehaviour
{
    private const float ShowSeconds = 3f;

    private readonly List<KeyValuePair<string, float>> shown = new List<KeyValuePair<string, float>>();

    // A message stays visible for a few seconds.
    public void ShowMessage(string text)
    {
        shown.Add(new KeyValuePair<string, float>(text, Time.time + ShowSeconds));
    }

    public string[] GetVisibleMessages()
    {
        shown.RemoveAll(m => m.Value <= Time.time);
        return shown.ConvertAll(m => m.Key).ToArray();
    }
}

public class AudioButton : MonoBehaviour
{
    private bool audioEnabled = true;

    public void Click() { audioEnabled = !audioEnabled; }
}

// The first press arms and asks again; the second quits.
public class QuitButton : MonoBehaviour
{
    public MessageManager messageManager;

    private bool armed;

    public void Click()
    {
        if (armed)
        {
            Application.Quit();
            return;
        }
        armed = true;
        messageManager.ShowMessage("<b>Click again</b> to quit");
    }
}
