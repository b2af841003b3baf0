/*
 * Runs the app's software update cycle as a state machine. It reads a remote JSON manifest,
 * downloads a package matched to the current language with progress, checks the package's SHA-256,
 * and opens it as an installer before quitting the app. Every state change passes through the
 * CurrentState setter, which raises StateChanged and removes the update notification whenever the
 * new state is not NewUpdateAvailable. Start must run first, because it subscribes to notification
 * responses, clears leftover packages and may schedule an automatic check. Public operations throw
 * InvalidOperationException when called in the wrong state, while failures inside them are logged
 * and become a Failed state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Threading;

using log4net;
using ScreenInStyleCommon.SoftwareUpdate;
using State = ScreenInStyleCommon.SoftwareUpdate.State;
using ScreenInStyle.Models.SoftwareUpdate;
using ScreenInStyle.Models.LocalNotification;
using ScreenInStyle.AppSettings;
using ScreenInStyle.Common;
using Newtonsoft.Json;
using System.IO;
using System.Security.Cryptography;
using ScreenInStyleCommon.SystemUtils;
using ScreenInStyle.AppSettings.Capability;
using ScreenInStyle.Models.SystemHelpers;

namespace ScreenInStyle.Controllers
{

/// <summary>
/// ソフトウェア更新に関する機能を提供します
/// </summary>
public class SoftwareUpdateController : ISoftwareUpdateService, IScreenInStyleFunctionService
{
public event EventHandler<State.SoftwareUpdateState> StateChanged;

/// <summary>
/// 現在の状態
/// </summary>
public State.SoftwareUpdateState CurrentState
{
get => CurrentState_;
private set
{
// Assigning a state equal to the current one does nothing: no event is raised and the notification
// is left alone.
if (CurrentState_ == value) { return; }

CurrentState_ = value;
// The notification only survives while an update is offered, so Checking, Downloading, Failed and
// every other state clear it.
if (!(CurrentState_ is State.NewUpdateAvailable))
{
RemoveUpdateNotification();
}
// Subscribers run synchronously on whichever thread assigned the state, which can be the
// thread-pool thread started by Start or the download loop.
StateChanged?.Invoke(this, CurrentState_);
}
}

/// <summary>
/// ダウンロードしたパッケージ情報
/// </summary>
public string UpdatePackageInfo { get; private set; }



/// <summary>
/// コンストラクタ
/// </summary>
public SoftwareUpdateController(
ISystemInfoProvider system_info_provider,
IAppCapabilityService app_capability,
IAppSettingsService settings_service,
ILocalNotificationService notification_service,
IHttpClientFactory http_client_factory,
ISoftwareUpdateWizardManager swup_wizard_manager,
TimeSpan auto_check_delay,
string package_download_directory_path)
{
system_info_provider_ = system_info_provider;
settings_service_ = settings_service;
notification_service_ = notification_service;
http_client_factory_ = http_client_factory;
swup_wizard_manager_ = swup_wizard_manager;

auto_check_delay_ = auto_check_delay;
package_download_directory_path_ = package_download_directory_path;

// The manifest URL and the package extension are read once here, so later capability changes are
// not picked up.
update_info_url_ = app_capability.SisInformationUrl;
update_package_extension_ = app_capability.UpdatePackageExtension;
}


/// <summary>
/// 起動
/// </summary>
public void Start()
{
// This guard keeps the notification handler from being subscribed twice; Stop does not reset
// started_, so calling Start again after Stop returns here.
if (started_) { return; }
started_ = true;

notification_service_.NotificationRespond += OnNotificationRespond;

// The task is not awaited, so Start returns at once and the caller is not told how the cleanup or
// the check went.
Task.Run(async () =>
{
// パッケージが残っている場合は削除する
// インストーラーを実行したにもかかわらず何かしらの原因でソフトが起動していない場合
// （アップデートをキャンセルした際に起動されてしまった場合等）、不要なデータが残っている
ClearDownloadedPackage();

// 自動アップデート確認を行う(アプリが落ち着いてからに設定)
if (settings_service_.Settings.General.AutomaticallyCheckForUpdates)
{
await Task.Delay(auto_check_delay_);
// After the delay, a check runs only if nothing else has moved the state away from Idle in the
// meantime, so a check or download started by the user is not interrupted.
if (CurrentState is State.Idle)
{
await CheckUpdate();
}
}
});
}

/// <summary>
/// 中断
/// </summary>
public void Stop()
{
if (!started_) { return; }
RemoveUpdateNotification();
notification_service_.NotificationRespond -= OnNotificationRespond;
}



/// <summary>
/// アップデートの確認
/// </summary>
public async Task CheckUpdate()
{
try
{
await CheckUpdateImpl();
}
catch (Exception ex)
{
logger_.Error(ex);
// Exceptions are logged and turned into Failed here, so callers of CheckUpdate do not see them.
CurrentState = new State.Failed(ex.Message);
}
}

/// <summary>
/// 更新パッケージのダウンロード
/// </summary>
public async Task DownloadPackage(CancellationToken cancellation_token)
{
if (!(CurrentState is State.NewUpdateAvailable state))
{
throw new InvalidOperationException("Not ready to download the package.");
}

try
{
var package_path = await DownloadPackageImpl(state.PackageInfo, cancellation_token);
CurrentState = new State.WaittingForInstall(package_path);
}
catch (OperationCanceledException e) when (e.CancellationToken == cancellation_token)
{
// The filter admits only cancellations that carry this token, and the state returns to Idle only
// if the token was actually signalled; cancellations carrying another token fall to the general
// catch and become Failed.
if (cancellation_token.IsCancellationRequested)
{
logger_.Info("Download canceled.");
CurrentState = new State.Idle();
}
else
{
logger_.Error(e);
CurrentState = new State.Failed(e.Message);
}
}
catch (Exception e)
{
logger_.Error(e);
CurrentState = new State.Failed(e.Message);
}
}

/// <summary>
/// 更新パッケージのインストール
/// </summary>
public void InstallPackage()
{
if (!(CurrentState is State.WaittingForInstall state))
{
throw new InvalidOperationException("Not ready to install the package.");
}

try
{
ExecInstaller(state.PackagePath);
// Quit is skipped when launching the installer throws, and the state then becomes Failed instead.
Application.Current?.Quit(); // インストーラー実行後はアプリを終了する
}
catch (Exception e)
{
logger_.Error(e);
CurrentState = new State.Failed(e.Message);
}
}

/// <summary>
/// インストーラー情報の取り出し
/// </summary>
public PackageInfo GetUpdatePackageInfo()
{
if (!(CurrentState is State.NewUpdateAvailable state))
{
throw new InvalidOperationException("No package found.");
}

return state.PackageInfo;
}

/// <summary>
/// アップデートウィザードの開始
/// </summary>
public void StartUpdateWizard()
{
if (!(CurrentState is State.NewUpdateAvailable))
{
throw new InvalidOperationException("Not ready to start update wizard.");
}

// The notification is removed while the state stays NewUpdateAvailable, so the setter would not
// remove it on its own.
RemoveUpdateNotification();

try
{
swup_wizard_manager_.Start();
}
catch (Exception e)
{
logger_.Error(e);
CurrentState = new State.Failed(e.Message);
}
}

/// <summary>
/// アップデートウィザードのキャンセル
/// </summary>
public void CancelUpdateWizard()
{
// This method has no state precondition and always resets the state to Idle.
swup_wizard_manager_.Dismiss();

logger_.Info("Update wizard canceled.");
CurrentState = new State.Idle();
}



private void ClearDownloadedPackage()
{
if (Directory.Exists(package_download_directory_path_))
{
// The whole directory is deleted recursively, including any files this class did not put there.
Directory.Delete(package_download_directory_path_, true);
}
}

/// <summary>
/// アップデートの確認
/// </summary>
private async Task CheckUpdateImpl()
{
CurrentState = new State.Checking();
logger_.Info("Start checking update.");
// The first manifest entry that passes IsTarget wins, so manifest order decides which entry is
// used when several match.
var update = (await GetUpdateInfo()).UpdateInfo.FirstOrDefault(IsTarget);
if (update != null)
{
var current_version = system_info_provider_.GetAppVersion();
// Only a strictly newer version is offered; an equal version ends in NoUpdateAvailable.
if (update.PackageInfo.PackageVersion > current_version)
{
logger_.Info("New update is available.");
// The notification is shown before the state changes, and the setter keeps it because the new
// state is NewUpdateAvailable.
ShowUpdateNotification();
CurrentState = new State.NewUpdateAvailable(update.PackageInfo);
return;
}
logger_.Info("No update is available.");
CurrentState = new State.NoUpdateAvailable();
return;
}
logger_.Info("No update information provided for the current OS.");
CurrentState = new State.NoUpdateAvailable();
}

/// <summary>
/// アップデート情報の取得
/// </summary>
private async Task<SisInformationJson> GetUpdateInfo()
{
var client = http_client_factory_.CreateClient("SoftwareUpdateService");
// The status code is not checked; the body is deserialized whatever it holds, and a null result
// becomes an InvalidOperationException.
using var response = await client.GetAsync(update_info_url_);
using var response_stream = await response.Content.ReadAsStreamAsync();
using var sr = new StreamReader(response_stream);
using var jr = new JsonTextReader(sr);

var serializer = new JsonSerializer();
return serializer.Deserialize<SisInformationJson>(jr) ?? throw new InvalidOperationException("Failed to get update information.");
}

/// <summary>
/// 更新用パッケージのダウンロード
/// </summary>
private async Task<string> DownloadPackageImpl(PackageInfo package_info, CancellationToken cancellation_token)
{
// The state moves to Downloading before the URL is resolved, so a lookup failure is reported
// through DownloadPackage's catch as Failed.
CurrentState = new State.Downloading(0);

var system_locale = system_info_provider_.GetCulture();
// For a culture of ja-JP, the lookup tries the key "ja" first and then "en".
var request_url = package_info.PackageUrls.GetValueOrDefault(system_locale.TwoLetterISOLanguageName) ?? // 2字言語
package_info.PackageUrls.GetValueOrDefault("en") ?? // 英語
throw new InvalidOperationException("No package URL for the current locale."); // どちらもなければ例外

Directory.CreateDirectory(package_download_directory_path_); // ダウンロードフォルダがなければ作成

// A GUID in the file name keeps repeated downloads into the same directory from colliding.
var package_filename = $"ScreenInStyleUpdate_{Guid.NewGuid()}{update_package_extension_}";
var package_path = Path.Combine(package_download_directory_path_, package_filename);

logger_.Info($"Downloading package from {request_url} to {package_filename}");
// An unknown total size is reported as null and shown as 0 percent.
await DownloadFile(request_url, package_path, p => { CurrentState = new State.Downloading(p ?? 0); }, cancellation_token);
// DownloadFile has returned, so its file stream is closed before the hash is read. A file that
// fails the check stays on disk until the next Start clears the directory.
await CheckFileIntegrity(package_path, package_info.Sha256);

return package_path;
}

/// <summary>
/// ファイルのダウンロード
/// </summary>
/// <param name="request_uri">ダウンロード元</param>
/// <param name="save_path">ダウンロード先</param>
/// <param name="on_progress">進行状況を通知するコールバック</param>
/// <param name="cancellation_token">キャンセルトークン</param>
private async Task DownloadFile(string request_uri, string save_path, Action<int?> on_progress, CancellationToken cancellation_token)
{
var client = http_client_factory_.CreateClient();
// ResponseHeadersRead lets the body be streamed to disk instead of being buffered whole in memory.
var response = await client.GetAsync(request_uri, HttpCompletionOption.ResponseHeadersRead, cancellation_token);
response.EnsureSuccessStatusCode();

var total_bytes = response.Content.Headers.ContentLength;
using var content_stream = await response.Content.ReadAsStreamAsync();
using var file_stream = new FileStream(save_path, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true);

// Without a Content-Length there is one null report here, and after that only the final 100 when
// the stream ends.
if (total_bytes == null) // サイズ不明
{
on_progress(null);
}

var total_read = 0L;
var buffer = new byte[8192];

// 全データ読み込みまでループ
do
{
var read = await content_stream.ReadAsync(buffer, 0, buffer.Length, cancellation_token);
// A read of zero bytes marks the end of the body, so 100 is reported even when the size was
// unknown.
if (read == 0) // ストリームからの読み込みが完了した場合（ダウンロード完了）
{
on_progress(100);
break;
}
await file_stream.WriteAsync(buffer, 0, read, cancellation_token);

total_read += read;
if (total_bytes != null)
{
// The division is done in double to avoid integer division; reading 250,000 of 1,000,000 bytes
// reports 25.
var progress = (int)((double)total_read / total_bytes.Value * 100);
on_progress(progress); // ダウンロード進捗
}
} while (!cancellation_token.IsCancellationRequested);
// The loop also ends when the token is signalled between reads. Throwing with that token lets
// DownloadPackage's filter match it and reset the state to Idle.
if (cancellation_token.IsCancellationRequested) { throw new OperationCanceledException("Download canceled.", cancellation_token); }
}

/// <summary>
/// ダウンロードしたファイルの整合性を確認する
/// </summary>
/// <param name="file_path">確認するファイル</param>
/// <param name="expected_hash">確認に使用するハッシュ値</param>
private async Task CheckFileIntegrity(string file_path, string expected_hash)
{
using var sha256 = SHA256.Create();
using var file_stream = new FileStream(file_path, FileMode.Open, FileAccess.Read, FileShare.Read, 8192, true);

// UIを止めないように別スレッドで計算する
byte[] raw_hash;
// ComputeHash reads the stream synchronously, so it runs on the thread pool.
raw_hash = await Task.Run(() =>
{
return sha256.ComputeHash(file_stream);
});

// Each byte becomes two lowercase hex digits, for example 0xAB becomes "ab". The ignore-case
// comparison also accepts uppercase hashes in the manifest.
var rendered_hash = string.Join("", raw_hash.Select(b => $"{b:x2}"));
if (!rendered_hash.Equals(expected_hash, StringComparison.OrdinalIgnoreCase))
{
logger_.Error("Package integrity check failed.");
throw new InvalidOperationException("Package integrity check failed.");
}
logger_.Info("Package integrity check passed.");
}

/// <summary>
/// インストーラーの実行
/// </summary>
/// <param name="package_file">インストーラーのパス</param>
private void ExecInstaller(string package_file)
{
logger_.Info($"Start executing the installer: {Path.GetFileName(package_file)}");
// With UseShellExecute the file is opened through the OS shell, so the package extension decides
// how it is launched.
System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
{
FileName = package_file,
WorkingDirectory = Path.GetDirectoryName(package_file),
UseShellExecute = true, // プロセスで実行可能なファイルを直接実行
});
}

/// <summary>
/// アップデート情報が使用可能かどうか
/// </summary>
private bool IsTarget(UpdateInfo info)
{
var target = info.Target;

// OS
var os = system_info_provider_.GetOsIdentifier();
// The OS identifier must match, ignoring case; this is the only check that cannot be skipped.
if (!target.OS.Equals(os, StringComparison.OrdinalIgnoreCase)) { return false; }

// アーキテクチャ
if (target.Architecures != null)
{
// A null architecture list accepts any architecture; otherwise the current one must appear in the
// list.
var arch = system_info_provider_.GetArchitectureIdentifier();
if (!target.Architecures.Exists(x => x.Equals(arch, StringComparison.OrdinalIgnoreCase))) { return false; }
}

// OSバージョン範囲
if (target.VersionRange != null)
{
var os_version = system_info_provider_.GetOsVersion();

// Both bounds are inclusive, and a missing bound leaves that end open. With a minimum of 10.0 and
// a maximum of 11.0, an OS version of 10.5 passes and 12.0 fails.
if (target.VersionRange.MinVersion is VersionNumber min_version && os_version < min_version) { return false; }
if (target.VersionRange.MaxVersion is VersionNumber max_version && os_version > max_version) { return false; }
}
return true;
}

/// <summary>
/// アップデート通知を表示する
/// </summary>
private void ShowUpdateNotification()
{
// 失敗しても処理を続ける
try
{
// Errors are swallowed so that a failing notification service does not stop the state from
// reaching NewUpdateAvailable.
notification_service_.ShowNotification(new NotificationData(
ScreenInStyleCommon.Resources.Strings.AppStrings.softwareUpdateNotificationTitle,
ScreenInStyleCommon.Resources.Strings.AppStrings.updateStatusNewUpdateAvailable,
update_notification_id_));
}
catch { }
}

/// <summary>
/// アップデート通知を削除する
/// </summary>
private void RemoveUpdateNotification()
{
// 失敗しても処理を続ける
try
{
notification_service_.RemoveDeliveredNotifications(new List<string>() { update_notification_id_ });
}
catch { }
}

/// <summary>
/// 通知押下時の処理
/// </summary>
private void OnNotificationRespond(object sender, NotificationData notification)
{
// Only responses to the update notification's fixed identifier are handled here.
if(notification.Identifier != update_notification_id_) { return; } // ソフトウェア更新用の通知でなければ

RemoveUpdateNotification();

// This state check keeps StartUpdateWizard from throwing when the update offer has already been
// replaced by another state.
if (CurrentState is State.NewUpdateAvailable)
{
// アップデートウィザードの開始
StartUpdateWizard();
}
}


private static readonly ILog logger_ = LogManager.GetCurrentClassLogger();

/// <summary>
/// The state starts as Idle, which lets the delayed automatic check in Start run.
/// </summary>
private State.SoftwareUpdateState CurrentState_ = new State.Idle();
private readonly ISystemInfoProvider system_info_provider_;
private readonly IAppSettingsService settings_service_;
private readonly ILocalNotificationService notification_service_;
private readonly IHttpClientFactory http_client_factory_;
private readonly ISoftwareUpdateWizardManager swup_wizard_manager_;

private readonly TimeSpan auto_check_delay_;
private bool started_;

private readonly string package_download_directory_path_;
private readonly string update_info_url_;
private readonly string update_package_extension_;
/// <summary>
/// This one identifier is shared by the show, remove and response-filter code, so all three must
/// keep using it.
/// </summary>
private readonly string update_notification_id_ = "swup_new_update";
}

} // namespace ScreenInStyle.Controllers
