using System;
using System.Collections.Generic;

namespace UnfairFlipsAccess.Windowless
{
    internal sealed class ModRow
    {
        public string Label;
        public Func<string> Detail;
        public Action Commit;
        public string Group;

        // Identity for cursor restoration across Refresh().
        public object Tag;

        // Returns null when the row can be activated.
        public Func<string> Unavailable;
    }

    internal abstract class WindowlessScreen
    {
        private readonly List<ModRow> _rows = new List<ModRow>();
        private int _cursor = -1;

        // Group of the last spoken row, so a group name is spoken only when it changes. Cleared
        // whenever the screen is entered anew.
        private string _spokenGroup;

        public abstract string Title { get; }
        protected abstract void BuildRows(List<ModRow> rows);

        public int Count { get { return _rows.Count; } }
        public int Cursor { get { return _cursor; } }
        public IList<ModRow> Rows { get { return _rows; } }

        public ModRow Current
        {
            get { return (_cursor >= 0 && _cursor < _rows.Count) ? _rows[_cursor] : null; }
        }

        public void Refresh()
        {
            // Rebuilds against live state, and keeps the cursor on the row with the same tag.
            // When that row is gone, the cursor goes back to the top.
            object keep = Current != null ? Current.Tag : null;
            _rows.Clear();
            try { BuildRows(_rows); }
            catch (Exception e) { ModLog.Error("BuildRows in " + Title, e); }
            // Default to the top first, so an empty build leaves the cursor at -1 and a missing
            // tag falls back to row 0.
            _cursor = _rows.Count > 0 ? 0 : -1;

            if (keep != null)
            {
                for (int i = 0; i < _rows.Count; i++)
                {
                    // Reference equality: it matches the string constants and the cached shop tag
                    // objects, because both hand out the same instances on every build.
                    if (_rows[i].Tag == keep) { _cursor = i; break; }
                }
            }
        }

        public bool Move(int delta)
        {
            if (_rows.Count == 0) return false;
            int next = _cursor + delta;
            // No wrap at either end; the caller can speak a boundary when this returns false.
            if (next < 0 || next >= _rows.Count) return false;
            _cursor = next;
            return true;
        }

        public bool MoveTo(int index)
        {
            if (index < 0 || index >= _rows.Count) return false;
            _cursor = index;
            return true;
        }

        // Moves to the next row whose label starts with the pressed letter, wrapping past the
        // end. Wraps once only so a missing letter does not loop forever.
        public bool JumpToLetter(char c)
        {
            if (_rows.Count == 0) return false;
            char want = char.ToUpperInvariant(c);
            for (int step = 1; step <= _rows.Count; step++)
            {
                // Starts one past the cursor, so pressing the same letter again moves on to the
                // next match; when the cursor is -1 the search starts at row 0.
                int i = (_cursor + step) % _rows.Count;
                string label = _rows[i].Label;
                if (string.IsNullOrEmpty(label)) continue;
                if (char.ToUpperInvariant(label[0]) == want) { _cursor = i; return true; }
            }
            return false;
        }

        // Moves the cursor to the first row of the next (dir > 0) or the previous (dir < 0) run
        // of rows that share a Group. Returns false when there is nothing in that direction.
        public bool JumpGroup(int dir)
        {
            if (_rows.Count == 0 || _cursor < 0) return false;
            string here = _rows[_cursor].Group;
            if (dir > 0)
            {
                for (int i = _cursor + 1; i < _rows.Count; i++)
                    if (!SameGroup(_rows[i].Group, here)) { _cursor = i; return true; }
                return false;
            }
            // Backwards: skip to the start of the current run, then to the start of the one
            // before it.
            int j = _cursor - 1;
            while (j >= 0 && SameGroup(_rows[j].Group, here)) j--;
            if (j < 0) return false;
            string prev = _rows[j].Group;
            while (j > 0 && SameGroup(_rows[j - 1].Group, prev)) j--;
            _cursor = j;
            return true;
        }

        private static bool SameGroup(string a, string b)
        {
            return string.Equals(a ?? "", b ?? "", StringComparison.Ordinal);
        }

        // Null when no row is selected.
        public string CurrentGroup { get { return Current != null ? Current.Group : null; } }

        public void SpeakCurrent(bool interrupt = true)
        {
            ModRow r = Current;
            // The group memory is cleared so the next row, once rows exist, carries its heading.
            if (r == null) { Speech.Say(Title + " is empty.", interrupt); _spokenGroup = null; return; }

            // The group is spoken in front of the row whenever it differs from the group of the
            // row spoken before.
            string prefix = "";
            if (!string.IsNullOrEmpty(r.Group) && !SameGroup(r.Group, _spokenGroup))
                prefix = r.Group + ", ";
            _spokenGroup = r.Group;

            string why = "";
            if (r.Unavailable != null)
            {
                // Unavailable is asked each time the row is spoken, so the reason follows live
                // state such as current money.
                string reason = SafeCall(r.Unavailable);
                if (!string.IsNullOrEmpty(reason)) why = ", unavailable, " + reason;
            }
            // Positions are 1-based for speech, so the first of ten rows reads "1 of 10".
            Speech.Say(prefix + r.Label + why + ", " + (_cursor + 1) + " of " + _rows.Count, interrupt);
        }

        // Forgets the last spoken group, so the next row announced carries its heading again.
        public void ResetGroupAnnounce()
        {
            _spokenGroup = null;
        }

        // Speaks the current row's longer help text.
        public void SpeakDetail()
        {
            ModRow r = Current;
            if (r == null) return;
            if (r.Detail == null) { Speech.Say("No detail for " + r.Label + ".", true); return; }
            string d = SafeCall(r.Detail);
            if (!string.IsNullOrEmpty(d)) Speech.Say(d, interrupt: true);
        }

        public void Activate()
        {
            ModRow r = Current;
            if (r == null) return;

            // Whatever Unavailable says goes into the speech line, so a row can explain exactly
            // why it will not act.
            if (r.Unavailable != null)
            {
                string why = SafeCall(r.Unavailable);
                if (!string.IsNullOrEmpty(why))
                {
                    Speech.Say(r.Label + " is unavailable. " + why, interrupt: true);
                    return;
                }
            }

            // Unavailable is checked before Commit, so an information row with a reason speaks the
            // reason instead.
            if (r.Commit == null) { Speech.Say(r.Label + " is information only.", interrupt: true); return; }

            try { r.Commit(); }
            catch (Exception e)
            {
                ModLog.Error("commit failed on row '" + r.Label + "'", e);
                Speech.Say("That action failed. See the log.", interrupt: true);
            }
            // Rebuilds even after a failed commit, so labels reflect whatever part of the action
            // took effect.
            Refresh();
        }

        // Reads the whole screen in order so a user can hear it end to end without pressing
        // Down at every row.
        public void SpeakAll()
        {
            if (_rows.Count == 0) { Speech.Say(Title + " is empty.", interrupt: true); return; }

            var sb = new System.Text.StringBuilder();
            sb.Append(Title).Append(". ");

            string lastGroup = null;
            for (int i = 0; i < _rows.Count; i++)
            {
                ModRow r = _rows[i];

                // Each group name is spoken once, where its run of rows starts.
                if (!string.IsNullOrEmpty(r.Group) && r.Group != lastGroup)
                {
                    sb.Append(r.Group).Append(". ");
                    lastGroup = r.Group;
                }

                sb.Append(r.Label).Append(". ");
            }
            Speech.Say(sb.ToString(), interrupt: true);
        }

        private static string SafeCall(Func<string> f)
        {
            // A throwing callback is logged and treated as null, which reads as available or as no
            // detail.
            try { return f(); }
            catch (Exception e) { ModLog.Error("row callback threw", e); return null; }
        }
    }
}
