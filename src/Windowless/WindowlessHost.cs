/*
 * Keeps a stack of screens whose top is the active one. Push and Pop refresh the new top and clear
 * its remembered group so the heading is spoken again, then speak a title line and queue the
 * current row after it. SetRoot and Reset change the stack without speaking. Pop never removes the
 * last screen, so the root stays.
 */
using System.Collections.Generic;

namespace UnfairFlipsAccess.Windowless
{
    // Owns the windowless stack. Push announces the screen title and first row, Pop restores it,
    // and Reset clears to the root without firing an announcement.
    internal sealed class WindowlessHost
    {
        private readonly List<WindowlessScreen> _stack = new List<WindowlessScreen>();

        public WindowlessScreen Active
        {
            get { return _stack.Count > 0 ? _stack[_stack.Count - 1] : null; }
        }

        public int Depth { get { return _stack.Count; } }

        public void SetRoot(WindowlessScreen screen)
        {
            _stack.Clear();
            if (screen != null) _stack.Add(screen);
        }

        public void Push(WindowlessScreen screen)
        {
            if (screen == null) return;
            _stack.Add(screen);
            screen.Refresh();
            screen.ResetGroupAnnounce();
            // The title interrupts and the row is queued behind it, so a five-row settings screen
            // says "Settings, 5 rows." and then its current row.
            Speech.Say(screen.Title + ", " + screen.Count + (screen.Count == 1 ? " row." : " rows."), true);
            screen.SpeakCurrent(interrupt: false);
        }

        public bool Pop()
        {
            // At depth one or zero this returns false and leaves the root in place.
            if (_stack.Count <= 1) return false;
            _stack.RemoveAt(_stack.Count - 1);
            WindowlessScreen top = Active;
            if (top != null)
            {
                top.Refresh();
                top.ResetGroupAnnounce();
                Speech.Say(top.Title + ".", true);
                top.SpeakCurrent(interrupt: false);
            }
            return true;
        }

        // Back to the root without announcing it.
        public void Reset()
        {
            while (_stack.Count > 1) _stack.RemoveAt(_stack.Count - 1);
        }

        public void RefreshAndSpeak()
        {
            WindowlessScreen top = Active;
            if (top == null) return;
            top.Refresh();
            top.SpeakCurrent();
        }
    }

}
