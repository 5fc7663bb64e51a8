using System.Collections.Generic;

namespace UnfairFlipsAccess.Windowless
{
    // The coin's upgrade list. On the title screen it reports that cleanly rather than presenting
    // an empty screen. The row labels read the live price and level, so the player is never
    // guessing at a cost. Activating a row hands the entry to ShopSim.Buy.
    internal sealed class WindowlessShopScreen : WindowlessScreen
    {
        // Tag of the single row shown when the upgrades are not loaded; the upgrade rows get a
        // tag per position (ShopTag below).
        private const string TagNone = "row.shop.none";

        public override string Title { get { return "Upgrades"; } }

        protected override void BuildRows(List<ModRow> rows)
        {
            ShopSnapshot snap = ShopSim.Capture();
            if (!snap.Ready)
            {
                rows.Add(new ModRow
                {
                    Tag = TagNone,
                    Label = snap.Problem ?? "Upgrades unavailable",
                    Detail = delegate { return "The upgrades appear once the game scene is loaded. Press Backspace to go back to the coin."; },
                    Unavailable = delegate { return "the upgrades are not loaded"; },
                });
                return;
            }

            for (int i = 0; i < snap.Entries.Count; i++)
            {
                ShopEntry e = snap.Entries[i];
                string label;
                // Maxed rows show no price or level, because Unavailable already refuses them.
                if (e.Maxed) label = e.Name + ", fully upgraded";
                else
                {
                    label = e.Name + ", " + (e.Cost.HasValue ? Fmt.Money(e.Cost.Value) : "price unknown");
                    // MaxLevel 0 means the entry has no level cap to report, so the level part is
                    // left out.
                    if (e.MaxLevel > 0) label += ", level " + e.Level + " of " + e.MaxLevel;
                }

                rows.Add(new ModRow
                {
                    Tag    = ShopTag(i),
                    Label  = label,
                    Detail = delegate { return ShopDetail(e); },
                    Unavailable = delegate {
                        if (e.Maxed) return "it is fully upgraded";
                        if (!e.Cost.HasValue) return "its price cannot be read";
                        // Money is read live on each check, so a row can become available without
                        // a rebuild; a cost of 500 with 320 held says 180 more.
                        long money = GameBinding.MoneyInCents();
                        if (money < e.Cost.Value) return "you need " + Fmt.Money(e.Cost.Value - money) + " more";
                        return null;
                    },
                    Commit = delegate { ShopSim.Buy(e); },
                });
            }
        }

        private static string ShopDetail(ShopEntry e)
        {
            var sb = new System.Text.StringBuilder();
            sb.Append(e.Name).Append(". ");
            if (e.Maxed)
            {
                sb.Append("Fully upgraded.");
                if (!string.IsNullOrEmpty(e.AllOutText)) sb.Append(' ').Append(MessageWatcher.Strip(e.AllOutText));
                return sb.ToString();
            }
            if (e.Cost.HasValue) sb.Append("Costs ").Append(Fmt.Money(e.Cost.Value)).Append(". ");
            if (e.MaxLevel > 0) sb.Append("Level ").Append(e.Level).Append(" of ").Append(e.MaxLevel).Append(". ");
            // need is checked again, because money may have risen past the cost since the entry's
            // Affordable flag was captured.
            if (!e.Affordable && e.Cost.HasValue)
            {
                long need = e.Cost.Value - GameBinding.MoneyInCents();
                if (need > 0) sb.Append("You need ").Append(Fmt.Money(need)).Append(" more.");
            }
            return sb.ToString();
        }

        // One tag per shop position, cached, so a rebuild of the list hands out the same tags and
        // the cursor stays on the position it was on.
        private static readonly Dictionary<int, object> _shopTags = new Dictionary<int, object>();

        private static object ShopTag(int i)
        {
            object tag;
            // Tags are keyed by position, not name, so if the game reorders its entries the cursor
            // stays on the slot, not on the upgrade.
            if (!_shopTags.TryGetValue(i, out tag)) { tag = new object(); _shopTags[i] = tag; }
            return tag;
        }

        // One phrase for the coin screen's upgrade row.
        public static string Summary()
        {
            ShopSnapshot snap = ShopSim.Capture();
            if (!snap.Ready) return null;

            int affordable = 0;
            int maxed = 0;
            foreach (ShopEntry e in snap.Entries)
            {
                // A maxed entry is never counted as affordable, so the two tallies never overlap.
                if (e.Maxed) maxed++;
                else if (e.Affordable) affordable++;
            }

            // This also catches a zero-entry shop, since 0 maxed equals 0 entries.
            if (maxed == snap.Entries.Count) return "all fully bought";
            if (affordable == 0) return "none affordable yet";
            return affordable + " affordable of " + snap.Entries.Count;
        }
    }

}
