/*
 * Shows and hides an IDialogView and turns one showing into an awaitable DialogResult.
 * ShowDialogAsync shows the view and then stores a pending completion source. CloseDialog hides
 * the view, completes that source with the given result, clears it and raises Responsed. Showing
 * again first resolves any earlier pending wait with No.
 */
using ScreenInStyle.UI.Components.Dialog;


namespace ScreenInStyle.UI.Components.Dialog
{

    public class DialogManager : IDialogManager
    {

        // ダイアログビュー
        private readonly IDialogView associatedView;

        // ダイアログ表示状態
        private TaskCompletionSource<DialogResult>? currentDialogTaskCompletionSource;


        /// <summary>
        /// ビューの応答イベント
        /// </summary>
        public event EventHandler<DialogResult>? Responsed;


        /// <summary>
        /// コンストラクター
        /// </summary>
        /// <param name="assosiatedView"></param>
        public DialogManager(IDialogView assosiatedView)
        {
            this.associatedView = assosiatedView;
        }


        /// <summary>
        /// ダイアログの非同期表示（閉じない）
        /// </summary>
        public void ShowDialog()
        {
            this.associatedView.Show();
            // Resolves a still-pending wait with No; clearing the field afterwards keeps SetResult
            // from being called twice on one source.
            this.currentDialogTaskCompletionSource?.SetResult(DialogResult.No);
            this.currentDialogTaskCompletionSource = null;
        }


        /// <summary>
        /// ダイアログの非同期表示
        /// </summary>
        /// <returns>ダイアログ応答</returns>
        public Task<DialogResult> ShowDialogAsync()
        {
            ShowDialog();

            // Created after ShowDialog so that call cannot complete it; awaiting code resumes
            // outside the SetResult call in CloseDialog.
            this.currentDialogTaskCompletionSource = new TaskCompletionSource<DialogResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            return this.currentDialogTaskCompletionSource.Task;
        }


        /// <summary>
        /// ダイアログを閉じる
        /// </summary>
        public void CloseDialog()
            => CloseDialog(DialogResult.No);

        /// <summary>
        /// ダイアログを閉じる
        /// </summary>
        /// <param name="result">応答</param>
        public void CloseDialog(DialogResult result)
        {
            this.associatedView.Hide();
            this.currentDialogTaskCompletionSource?.SetResult(result);
            this.currentDialogTaskCompletionSource = null;
            // Raised on every close, even when no asynchronous wait was pending.
            this.Responsed?.Invoke(this, result);
        }
    }
}
