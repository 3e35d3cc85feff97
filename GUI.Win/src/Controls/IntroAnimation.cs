using System.Windows;
using System.Windows.Controls;

namespace GUI.Win.Controls
{
    /// <summary>
    /// The login's setup animation in its plainest form: a moving bar, shown and running while PlayAnimation is true.
    /// </summary>
    public class IntroAnimation : ProgressBar
    {
        public IntroAnimation()
        {
            Height = 6;
            Visibility = Visibility.Hidden;
        }

        public bool PlayAnimation
        {
            get => IsIndeterminate;
            set
            {
                IsIndeterminate = value;
                Visibility = value ? Visibility.Visible : Visibility.Hidden;
            }
        }
    }
}
