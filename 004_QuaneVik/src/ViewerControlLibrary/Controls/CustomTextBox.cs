// The app's control library (ViewerControlLibrary): CustomTextBox, written from its callers.
// The app's text field (user name, password, e-mail, search, session title/notes).
// ActualText is what the user typed; with HideText the field shows one mask character per character
// (password) while ActualText keeps the real text. IsInvalidValue marks the value as rejected by the
// caller's check (red border) until the caller clears it. MyTextUpdated is raised on every text change,
// typed or set through SetText/ClearText.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ViewerControlLibrary
{
    public class CustomTextBox : TextBox
    {
        private const char MaskCharacter = '\u25CF';
        private static readonly Brush InvalidBorderBrush = CreateInvalidBorderBrush();

        private string RealText = string.Empty;
        private bool IsUpdatingShownText;

        public event Action MyTextUpdated;

        public static readonly DependencyProperty IsInvalidValueProperty =
            DependencyProperty.Register(nameof(IsInvalidValue), typeof(bool), typeof(CustomTextBox),
                new FrameworkPropertyMetadata(false, OnIsInvalidValueChanged));

        public static readonly DependencyProperty HideTextProperty =
            DependencyProperty.Register(nameof(HideText), typeof(bool), typeof(CustomTextBox),
                new FrameworkPropertyMetadata(false, OnHideTextChanged));

        public CustomTextBox()
        {
            Padding = new Thickness(4, 2, 4, 2);
            VerticalContentAlignment = VerticalAlignment.Center;
            CommandManager.AddPreviewExecutedHandler(this, OnPreviewCommandExecuted);
        }

        /// <summary>The real text, also while HideText masks what is shown.</summary>
        public string ActualText
        {
            get { return RealText; }
        }

        public bool IsInvalidValue
        {
            get { return (bool)GetValue(IsInvalidValueProperty); }
            set { SetValue(IsInvalidValueProperty, value); }
        }

        public bool HideText
        {
            get { return (bool)GetValue(HideTextProperty); }
            set { SetValue(HideTextProperty, value); }
        }

        public void SetFocus()
        {
            Focus();
            Keyboard.Focus(this);
            CaretIndex = Text.Length;
        }

        public void SetText(string NewText)
        {
            RealText = NewText ?? string.Empty;
            ShowRealText(RealText.Length);
            MyTextUpdated?.Invoke();
        }

        public void ClearText()
        {
            SetText(string.Empty);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (IsUpdatingShownText)
            {
                return;
            }

            if (!HideText)
            {
                RealText = Text;
            }
            else
            {
                int caret = ApplyMaskedEdit(e);
                ShowRealText(caret);
            }
            MyTextUpdated?.Invoke();
        }

        // Carries an edit made on the masked text over to the real text; returns the caret position.
        private int ApplyMaskedEdit(TextChangedEventArgs e)
        {
            string shown = Text;
            int oldLength = RealText.Length;

            if (e.Changes.Count == 1)
            {
                TextChange change = e.Changes.First();
                int offset = Math.Min(change.Offset, oldLength);
                int removed = Math.Min(change.RemovedLength, oldLength - offset);
                int added = Math.Min(change.AddedLength, Math.Max(0, shown.Length - offset));
                RealText = RealText.Remove(offset, removed).Insert(offset, shown.Substring(offset, added));
                return offset + added;
            }

            // Several changes at once: the typed or pasted characters end at the caret and are the
            // only characters that are not mask characters.
            int caret = Math.Min(CaretIndex, shown.Length);
            int start = caret;
            while (start > 0 && shown[start - 1] != MaskCharacter)
            {
                start--;
            }
            string inserted = shown.Substring(start, caret - start);
            int removedCount = Math.Max(0, oldLength - (shown.Length - inserted.Length));
            start = Math.Min(start, oldLength);
            removedCount = Math.Min(removedCount, oldLength - start);
            RealText = RealText.Remove(start, removedCount).Insert(start, inserted);
            return start + inserted.Length;
        }

        // Shows RealText, masked or not, without re-entering the edit handling.
        private void ShowRealText(int caret)
        {
            IsUpdatingShownText = true;
            try
            {
                Text = HideText ? new string(MaskCharacter, RealText.Length) : RealText;
                CaretIndex = Math.Max(0, Math.Min(caret, Text.Length));
            }
            finally
            {
                IsUpdatingShownText = false;
            }
        }

        private static void OnHideTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CustomTextBox box = (CustomTextBox)d;
            // Undo would bring back masked text as if typed, and copying the mask is pointless.
            box.IsUndoEnabled = !(bool)e.NewValue;
            box.ShowRealText(box.RealText.Length);
        }

        private static void OnIsInvalidValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CustomTextBox box = (CustomTextBox)d;
            if ((bool)e.NewValue)
            {
                box.BorderBrush = InvalidBorderBrush;
            }
            else
            {
                box.ClearValue(BorderBrushProperty);
            }
        }

        // Like a password box, a hidden text cannot be copied or cut.
        private static void OnPreviewCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (sender is CustomTextBox box && box.HideText &&
                (e.Command == ApplicationCommands.Copy || e.Command == ApplicationCommands.Cut))
            {
                e.Handled = true;
            }
        }

        private static Brush CreateInvalidBorderBrush()
        {
            SolidColorBrush brush = new SolidColorBrush(Color.FromRgb(0xD9, 0x30, 0x25));
            brush.Freeze();
            return brush;
        }
    }
}
