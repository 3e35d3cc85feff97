using System;
using System.Windows.Controls;

namespace Utilzr.WPF
{
    /// <summary>
    /// The application's button: raises ButtonClicked when it is clicked.
    /// </summary>
    public class AppButton : Button
    {
        public event EventHandler ButtonClicked;

        protected override void OnClick()
        {
            base.OnClick();
            ButtonClicked?.Invoke(this, EventArgs.Empty);
        }
    }
}
