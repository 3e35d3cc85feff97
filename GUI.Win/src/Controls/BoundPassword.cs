using System.Windows;
using System.Windows.Controls;

namespace GUI.Win.Controls
{
    /// <summary>
    /// Lets a PasswordBox's text be bound (BoundPassword.Value), which WPF does not allow on PasswordBox.Password itself;
    /// setting the bound value to null (e.g. after a logout) empties the box. The box is followed from the binding's first
    /// value on, which differs from the empty default when the view model's field starts null.
    /// </summary>
    public static class BoundPassword
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.RegisterAttached("Value", typeof(string), typeof(BoundPassword),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public static string GetValue(DependencyObject box) => (string)box.GetValue(ValueProperty);

        public static void SetValue(DependencyObject box, string value) => box.SetValue(ValueProperty, value);

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is PasswordBox box))
                return;
            box.PasswordChanged -= PasswordChanged;
            if (box.Password != (string)e.NewValue)
                box.Password = (string)e.NewValue ?? string.Empty;
            box.PasswordChanged += PasswordChanged;
        }

        private static void PasswordChanged(object sender, RoutedEventArgs e)
        {
            var box = (PasswordBox)sender;
            SetValue(box, box.Password);
        }
    }
}
