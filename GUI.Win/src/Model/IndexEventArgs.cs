using System;

namespace GUI.Win.Model
{
    /// <summary>
    /// Carries the index of the item an event is about, e.g. a smart scan's segment.
    /// </summary>
    public class IndexEventArgs : EventArgs
    {
        public int Index { get; }

        public IndexEventArgs(int index)
        {
            Index = index;
        }
    }
}
