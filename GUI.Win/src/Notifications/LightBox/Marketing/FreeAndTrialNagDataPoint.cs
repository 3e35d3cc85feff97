using GetText;

namespace GUI.Win.Notifications.LightBox.Marketing
{
    /// <summary>
    /// One figure of a nag lightbox: its value (e.g. "1.2 GB") and what it counts (e.g. "of space cleaned").
    /// </summary>
    public class FreeAndTrialNagDataPoint
    {
        public FreeAndTrialNagDataPoint(ITranslatable value, ITranslatable description)
        {
            Value = value;
            Description = description;
        }

        public ITranslatable Value { get; }
        public ITranslatable Description { get; }
    }
}
