/*
 * Event data carrying a single percentage value, fixed at construction and read-only afterwards.
 */
using System;

namespace GUI.Win.Model
{
    public class PercentEventArgs: EventArgs
    {
        public double Percent
        {
            get;
        }

        public PercentEventArgs(double percent)
        {
            Percent = percent;
        }
    }
}
