/*
 * Runs queued actions one at a time, in the order they were added, on a single long-running
 * consumer. Each caller receives a task that finishes when its action does.
 */
using System.Threading.Channels;

namespace ScreenInStyle.MonitorManagement
{
  /// <summary>
  /// 並列処理時に特定のタスクが終了するまで待つ必要があるとき用のワーカー
  /// </summary>
  internal class TaskWorker
  {
    record WorkerTask(Action Commands, TaskCompletionSource Promise);

    Task worker_;
    ChannelWriter<WorkerTask> writer_;

    public TaskWorker()
    {
      var channel = Channel.CreateUnbounded<WorkerTask>();
      writer_ = channel.Writer;
      // Unwrap is needed because StartNew with an async lambda returns a task of a task. Without
      // it, worker_ would complete at the lambda's first await instead of when the loop ends.
      worker_ = Task.Factory.StartNew(async () =>
      {
        while (await channel.Reader.WaitToReadAsync()) // チャネルからデータを読み取る
        {
          var task = await channel.Reader.ReadAsync();
          ExecuteTask(task);
        }
      }, TaskCreationOptions.LongRunning).Unwrap();
    }

    public async Task Stop()
    {
      // Completing the writer lets the loop finish the actions already queued. WaitToReadAsync
      // then returns false and worker_ completes.
      writer_.Complete();
      await worker_.ConfigureAwait(false);
    }

    public Task Add(Action task)
    {
      var promise = new TaskCompletionSource();
      writer_.WriteAsync(new(task, promise)).AsTask().Wait(); // ブロッキングで送信
      return promise.Task;
    }

    void ExecuteTask(WorkerTask task)
    {
      try
      {
        task.Commands();
        task.Promise.SetResult();
      }
      catch (Exception e)
      {
        // Exceptions go to the caller's task, so a failing action does not end the loop or skip
        // later actions.
        task.Promise.SetException(e);
      }
    }
  }
}
