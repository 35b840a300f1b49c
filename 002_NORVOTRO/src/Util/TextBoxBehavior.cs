/*
 * Provides two attached bool properties for text boxes. EscapeClearsText empties a TextBox when
 * Escape is released. HighlightTextOnFocus selects all text whenever keyboard focus arrives and
 * turns the first mouse click into a plain focus, so the click does not place the caret and undo
 * the selection. All handlers are static and hold no per-element state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NORVOTRO.Util
{
    public class TextBoxBehavior
    {
        #region EscapeClearsText

        public static readonly DependencyProperty EscapeClearsTextProperty =
            DependencyProperty.RegisterAttached("EscapeClearsText", typeof (bool),
            typeof (TextBoxBehavior),
            new FrameworkPropertyMetadata(false, OnEscapeClearsTextChanged));

        private static void OnEscapeClearsTextChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                var textBox = d as TextBox;
                if (textBox != null)
                {
                    // Removing before adding keeps repeated true assignments from attaching the
                    // handler twice.
                    textBox.KeyUp -= TextBoxKeyUp;
                    textBox.KeyUp += TextBoxKeyUp;
                }
            }
            else
            {
                var textBox = d as TextBox;
                if (textBox != null)
                {
                    textBox.KeyUp -= TextBoxKeyUp;
                }
            }
        }

        private static void TextBoxKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                ((TextBox)sender).Text = string.Empty;
            }
        }

        public static void SetEscapeClearsText(DependencyObject dependencyObject, bool escapeClearsText)
        {
            if (dependencyObject != null)
                dependencyObject.SetValue(EscapeClearsTextProperty, escapeClearsText);
        }

        public static bool GetEscapeClearsText(DependencyObject dependencyObject)
        {
            // A null object reads as false, and an unset property reads as its false default.
            return dependencyObject != null && (bool) dependencyObject.GetValue(EscapeClearsTextProperty);
        }
        #endregion

        #region HighlightTextOnFocus
        [AttachedPropertyBrowsableForChildren(IncludeDescendants = false)]
        [AttachedPropertyBrowsableForType(typeof(TextBox))]
        public static bool GetHighlightTextOnFocus(DependencyObject obj)
        {
            return (bool)obj.GetValue(HighlightTextOnFocusProperty);
        }

        public static void SetHighlightTextOnFocus(DependencyObject obj, bool value)
        {
            obj.SetValue(HighlightTextOnFocusProperty, value);
        }

        public static readonly DependencyProperty HighlightTextOnFocusProperty =
            DependencyProperty.RegisterAttached(
                "HighlightTextOnFocus",
                typeof(bool),
                typeof(TextBoxBehavior),
                new PropertyMetadata(false, HighlightTextOnFocusPropertyChanged));

        private static void HighlightTextOnFocusPropertyChanged(
            DependencyObject obj,
            DependencyPropertyChangedEventArgs e)
        {
            // Accepts any UIElement, not only a TextBox. Because GotKeyboardFocus and
            // PreviewMouseLeftButtonDown are routed, setting the property on a container covers
            // the text boxes inside it.
            if (!(obj is UIElement uiElement)) return;

            if ((bool)e.NewValue)
            {
                uiElement.GotKeyboardFocus += OnKeyboardFocusSelectText;
                uiElement.PreviewMouseLeftButtonDown += OnMouseLeftButtonDownSetFocus;
            }
            else
            {
                uiElement.GotKeyboardFocus -= OnKeyboardFocusSelectText;
                uiElement.PreviewMouseLeftButtonDown -= OnMouseLeftButtonDownSetFocus;
            }
        }

        private static void OnKeyboardFocusSelectText(object sender, KeyboardFocusChangedEventArgs e)
        {
            // OriginalSource is checked because, on a container, the event arrives from whichever
            // descendant got focus; non-TextBox targets are ignored.
            if (e.OriginalSource is TextBox textBox)
            {
                textBox.SelectAll();
            }
        }

        private static void OnMouseLeftButtonDownSetFocus(object sender, MouseButtonEventArgs e)
        {
            // The click usually lands on an element inside the TextBox template, so the TextBox is
            // looked for among the clicked element's ancestors; when none is found the click
            // passes on untouched.
            DependencyObject textBox = VisualTreeHelpers.FindAncestor<TextBox>((DependencyObject)e.OriginalSource);

            if (textBox == null) return;

            // Only the click that brings focus is swallowed. Marking it handled stops the default
            // caret placement from clearing the SelectAll done on focus, while later clicks in an
            // already focused box behave normally.
            if (!((TextBox)textBox).IsKeyboardFocusWithin)
            {
                ((UIElement)textBox).Focus();
                e.Handled = true;
            }
        }

        #endregion
    }
}
