/*
 * Adds two attached behaviours to any FrameworkElement. Setting IgnoreScrolling to true hooks
 * PreviewMouseWheel. The handler swallows the wheel input and raises a fresh MouseWheel event on
 * the element's logical parent, so the parent receives the scroll instead of the element. Setting
 * AttachIsPressed to true hooks MouseDown, MouseUp and MouseLeave, which write IsPressed so that
 * styles or bindings can react to it. Each change callback adds or removes handlers only when the
 * value actually changes, so repeated true values do not subscribe twice.
 */
namespace Utilzr.WPF.Behaviours
{
	using System.Windows;
	using System.Windows.Input;

	public static class FrameworkElementBehaviour
	{
		/// <summary>
		/// Defaults to false, so elements keep normal wheel handling until the property is set.
		/// </summary>
		public static readonly DependencyProperty IgnoreScrollingProperty = DependencyProperty.RegisterAttached("IgnoreScrolling", typeof(bool), typeof(FrameworkElementBehaviour), new PropertyMetadata(false, IgnoreScrollingPropertyChanged));

		public static void IgnoreScrollingPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			// Values set on non-FrameworkElement objects are stored but have no effect.
			var element = sender as FrameworkElement;
			if (element == null) return;

			if ((bool)e.NewValue)
				element.PreviewMouseWheel += Element_PreviewMouseWheel;
			else
				element.PreviewMouseWheel -= Element_PreviewMouseWheel;
		}

		private static void Element_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			var element = sender as FrameworkElement;
			if (element == null) return;

			// If an earlier preview handler already consumed the wheel, nothing is forwarded.
			if (e.Handled)
				return;

			e.Handled = true;
			// A new args object is needed because the original is marked handled and belongs to
			// the preview event. Device, timestamp and delta are copied.
			var newEventArgs = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
			newEventArgs.RoutedEvent = UIElement.MouseWheelEvent;
			// If the logical parent is null or not a UIElement, the wheel input is simply
			// swallowed.
			newEventArgs.Source = sender;
			(element.Parent as UIElement)?.RaiseEvent(newEventArgs);
		}

		public static bool GetIgnoreScrolling(FrameworkElement element)
		{
			return (bool)element.GetValue(IgnoreScrollingProperty);
		}

		public static void SetIgnoreScrolling(FrameworkElement element, bool val)
		{
			element.SetValue(IgnoreScrollingProperty, val);
		}

		/// <summary>
		/// Has no callback and is written only by the three mouse handlers below or by
		/// SetIsPressed.
		/// </summary>
		public static readonly DependencyProperty IsPressedProperty = DependencyProperty.RegisterAttached("IsPressed", typeof(bool), typeof(FrameworkElementBehaviour), new PropertyMetadata(false));
		public static readonly DependencyProperty AttachIsPressedProperty = DependencyProperty.RegisterAttached("AttachIsPressed", typeof(bool), typeof(FrameworkElementBehaviour), new PropertyMetadata(false, AttachIsPressedPropertyChanged));

		public static void AttachIsPressedPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			var element = sender as FrameworkElement;
			if (element == null) return;

			if ((bool)e.NewValue)
			{
				element.MouseDown += Element_MouseDown;
				element.MouseUp += Element_MouseUp;
				element.MouseLeave += Element_MouseLeave;
			}
			else
			{
				element.MouseDown -= Element_MouseDown;
				element.MouseUp -= Element_MouseUp;
				element.MouseLeave -= Element_MouseLeave;
			}
		}

		/// <summary>
		/// Leaving with the button held clears the flag, and re-entering does not restore it until
		/// the next MouseDown.
		/// </summary>
		private static void Element_MouseLeave(object sender, MouseEventArgs e) => (sender as FrameworkElement)?.SetValue(IsPressedProperty, false);
		private static void Element_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e) => (sender as FrameworkElement)?.SetValue(IsPressedProperty, false);
		private static void Element_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) => (sender as FrameworkElement)?.SetValue(IsPressedProperty, true);

		public static bool GetIsPressed(FrameworkElement element) => (bool)element.GetValue(IsPressedProperty);
		public static void SetIsPressed(FrameworkElement element, bool val) => element.SetValue(IsPressedProperty, val);
		public static bool GetAttachIsPressed(FrameworkElement element) => (bool)element.GetValue(AttachIsPressedProperty);
		public static void SetAttachIsPressed(FrameworkElement element, bool val) => element.SetValue(AttachIsPressedProperty, val);
	}
}
