/*
 * Decides, on iOS and Mac Catalyst, whether a typed or pasted edit may change a text field by
 * asking the owning SisNumericalUpDown. It reads the current text and the selection as character
 * offsets from the document start, rather than using the NSRange that UIKit passes.
 */
namespace ScreenInStyle.UI.Components
{
    /// <summary>
    /// [iOS],[MacCatalyst] <see cref="UIKit.UITextFieldDelegate"/> for <see cref="SisNumericalUpDown"/>
    /// </summary>
    /// <remarks>
    /// コンストラクタ
    /// </remarks>
    /// <param name="control"><see cref="SisNumericalUpDown"/></param>
    public class UITextFieldDelegateForSisNumericUpDown(SisNumericalUpDown control) : UIKit.UITextFieldDelegate
    {
        //===========================================
        // フィールド

        /// <summary>
        /// <see cref="SisNumericalUpDown"/>
        /// </summary>
        private SisNumericalUpDown control_ = control;

        //===========================================
        // メソッド

        /// <inheritdoc />
        public override bool ShouldChangeCharacters(UIKit.UITextField textField, Foundation.NSRange range,
            string replacementString)
        {
            // A null Text is treated as empty, so CanChangeText always receives a string.
            string text = textField.Text ?? string.Empty;
            (int start, int end) = textField.SelectedTextRange is { } selectedTextRange
                ? ((int)textField.GetOffsetFromPosition(textField.BeginningOfDocument, selectedTextRange.Start),
                    (int)textField.GetOffsetFromPosition(textField.BeginningOfDocument, selectedTextRange.End))
                : (0, 0);
            // With no selection, (0, 0) is passed, meaning an insertion point at the start.
            // Selecting "23" in "1234" gives start 1 and end 3. A false result rejects the edit.
            return control_.CanChangeText(text, replacementString, start, end);
        }
    }
}
