using CommunityToolkit.Mvvm.ComponentModel;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using NLog;

using ScreenInStyle.AppSettings;
using ScreenInStyle.AppSettings.Capability;
using ScreenInStyle.Notification;
using ScreenInStyleCommon.Resources.Strings;
using ScreenInStyleCommon.SoftwareUpdate;
using ScreenInStyleCommon.SoftwareUpdate.State;
using ScreenInStyleCommon.SystemUtils;
using ScreenInStyle.UI.Contents.SoftwareUpdateWizard;

using System.Diagnostics;
using System.Security.Cryptography;

namespace ScreenInStyle.SoftwareUpdate;

/// <summary>
/// Convert JSON string to VersionNumber
/// </summary>
internal class VersionNumberConverter : JsonConverter
{
	public override bool CanConvert(Type objectType)
	{
		return objectType == typeof(VersionNumber);
	}

	public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
	{
		if (reader.TokenType == JsonToken.String)
		{
			return new VersionNumber((string)(reader.Value ?? string.Empty));
		}
		// Null or missing versions deserialize to null; any non-string token is rejected.
		if (reader.TokenType == JsonToken.Null || reader.TokenType == JsonToken.Undefined)
		{
			return null;
		}
		throw new JsonSerializationException("Unexpected token type.");
	}

	public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
	{
		if (value is VersionNumber ver)
		{
			writer.WriteValue(ver.ToString());
		}
	}
}

/// <summary>
/// Logic implementation for software updating
/// </summary>
public class SoftwareUpdateService : ISoftwareUpdateService, IScreenInStyleFunctionService
{
	/// <summary>
	/// Constructor
	/// </summary>
	/// <param name="system_info">System information</param>
	/// <param name="app_capability">Capability of this app</param>
	/// <param name="settings_service">ScreenInStyle settings service</param>
	/// <param name="notification_service">Local notification service</param>
	/// <param name="http_client_factory">HttpClientFactory</param>
	/// <param name="swup_wizard_manager">Software update wizard manager</param>
	/// <param name="auto_check_delay">Auto check delay</param>
	/// <param name="package_download_directory_path">Package download directory path</param>
	public SoftwareUpdateService(ISystemInfoProvider system_info
		, IAppCapabilityService app_capability
		, IAppSettingsService settings_service
		, ILocalNotificationService notification_service
		, IHttpClientFactory http_client_factory
		, ISoftwareUpdateWizardManager swup_wizard_manager
		, TimeSpan auto_check_delay
		, string package_download_directory_path)
	{
		system_info_provider_ = system_info;
		settings_service_ = settings_service;
		notification_service_ = notification_service;
		http_client_factory_ = http_client_factory;
		swup_wizard_manager_ = swup_wizard_manager;
		auto_check_delay_ = auto_check_delay;
		package_download_directory_path_ = package_download_directory_path;
		update_info_url_ = app_capability.SisInformationUrl;
	}

	#region ISoftwareUpdateService

	/// <summary>
	/// Start the service
	/// </summary>
	public void Start()
	{
		// Repeated Start calls do nothing, so the event handler is attached only once.
		if (started_)
		{
			return;
		}
		started_ = true;
		notification_service_.NotificationRespond += OnNotificationRespond;
		_ = Task.Run(async () =>
		{
			// Removes packages left over from earlier runs before any new download can start.
			ClearDownloadedPackage();
			if (settings_service_.Settings.General.AutomaticallyCheckForUpdates)
			{
				await Task.Delay(auto_check_delay_);
				// Skips the automatic check if another operation changed the state during the
				// delay.
				if (CurrentState is Idle)
				{
					await CheckUpdate();
				}
			}
		});
	}

	/// <summary>
	/// Stop the service
	/// </summary>
	public void Stop()
	{
		if (!started_)
		{
			return;
		}
		RemoveUpdateNotification();
		notification_service_.NotificationRespond -= OnNotificationRespond;
	}

	/// <summary>
	/// Check if a new version is available.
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
			CurrentState = new Failed(ex.Message);
		}
	}

	/// <summary>
	/// Download the package.
	/// </summary>
	/// <param name="cancellation_token">Cancellation token</param>
	public async Task DownloadPackage(CancellationToken cancellation_token)
	{
		if (CurrentState is not NewUpdateAvailable state)
		{
			throw new InvalidOperationException("Not ready to download the package.");
		}
		try
		{
			var package_path = await DownloadPackageImpl(state.PackageInfo, cancellation_token);
			CurrentState = new WaittingForInstall(package_path);
		}
		catch (OperationCanceledException ex) when (ex.CancellationToken == cancellation_token)
		{
			// The token matches, but it is reported as a user cancel only if it was actually
			// signalled; otherwise it is treated as a failure.
			if (cancellation_token.IsCancellationRequested)
			{
				logger_.Info("Download canceled.");
				CurrentState = new Idle();
			}
			else
			{
				logger_.Error(ex);
				CurrentState = new Failed(ex.Message);
			}
		}
		catch (Exception ex)
		{
			logger_.Error(ex);
			CurrentState = new Failed(ex.Message);
		}
	}

	/// <summary>
	/// Install the downloaded package.
	/// </summary>
	public void InstallPackage()
	{
		if (CurrentState is not WaittingForInstall state)
		{
			throw new InvalidOperationException("Not ready to install the package.");
		}
		try
		{
			ExecInstaller(state.PackagePath);
			// The app quits right after launching the installer; if there is no current
			// Application nothing quits and the state stays WaittingForInstall.
			Microsoft.Maui.Controls.Application.Current?.Quit();
		}
		catch (Exception ex)
		{
			logger_.Error(ex);
			CurrentState = new Failed(ex.Message);
		}
	}

	/// <summary>
	/// New update package info
	/// </summary>
	/// <returns>New update package info</returns>
	public PackageInfo GetUpdatePackageInfo()
	{
		if (CurrentState is not NewUpdateAvailable state)
		{
			throw new InvalidOperationException("No package found.");
		}
		return state.PackageInfo;
	}

	/// <summary>
	/// Start the update wizard.
	/// </summary>
	public void StartUpdateWizard()
	{
		if (CurrentState is not NewUpdateAvailable)
		{
			throw new InvalidOperationException("Not ready to start update wizard.");
		}
		// The notification is withdrawn before the wizard opens, since the wizard now presents the
		// update.
		RemoveUpdateNotification();
		try
		{
			swup_wizard_manager_.Start();
		}
		catch (Exception ex)
		{
			logger_.Error(ex);
			CurrentState = new Failed(ex.Message);
		}
	}

	/// <summary>
	/// Cancel the update wizard.
	/// </summary>
	public void CancelUpdateWizard()
	{
		swup_wizard_manager_.Dismiss();
		logger_.Info("Update wizard canceled.");
		// Returning to Idle also removes any remaining update notification through the setter.
		CurrentState = new Idle();
	}

	/// <summary>
	/// Current state
	/// </summary>
	public SoftwareUpdateState CurrentState
	{
		get
		{
			return CurrentState_;
		}
		private set
		{
			// States are records, so this compares by value: a repeated Downloading(42) or a
			// second Idle raises no StateChanged event, and progress only notifies when the
			// percentage changes.
			if (CurrentState_ == value)
			{
				return;
			}
			CurrentState_ = value;
			// Leaving NewUpdateAvailable for any other state always withdraws the delivered
			// notification, so callers need not remove it themselves.
			if (CurrentState_ is not NewUpdateAvailable)
			{
				RemoveUpdateNotification();
			}
			StateChanged?.Invoke(this, CurrentState_);
		}
	}

	/// <summary>
	/// State changed callback
	/// </summary>
	public event EventHandler<SoftwareUpdateState>? StateChanged;

	/// <summary>
	/// Update package info
	/// </summary>
	public string? UpdatePackageInfo { get; private set; }

	#endregion

	#region private

	/// <summary>
	/// Clear the downloaded package directory.
	/// </summary>
	private void ClearDownloadedPackage()
	{
		if (Directory.Exists(package_download_directory_path_))
		{
			Directory.Delete(package_download_directory_path_, true);
		}
	}

	/// <summary>
	/// Check if a new version is available.
	/// </summary>
	private async Task CheckUpdateImpl()
	{
		CurrentState = new Checking();
		logger_.Info("Start checking update.");
		var info = await GetUpdateInfo();
		// The first entry matching this OS, architecture and OS version wins, so the order of the
		// server's list decides ties.
		var target = info.UpdateInfo.FirstOrDefault(IsTarget);
		if (target is not null)
		{
			var cur_version = system_info_provider_.GetAppVersion();
			// Equal versions count as no update; only a strictly newer package is offered.
			if (!(target.PackageInfo.PackageVersion > cur_version))
			{
				logger_.Info("No update is available.");
				CurrentState = new NoUpdateAvailable();
				return;
			}
			logger_.Info("New update is available.");
			// The notification is shown before the state is set; the setter keeps it because the
			// new state is NewUpdateAvailable.
			ShowUpdateNotification();
			CurrentState = new NewUpdateAvailable(target.PackageInfo);
			return;
		}
		logger_.Info("No update information provided for the current OS.");
		CurrentState = new NoUpdateAvailable();
	}

	/// <summary>
	/// Get the update information from the update server.
	/// </summary>
	/// <returns>Update information</returns>
	private async Task<SisInformationJson> GetUpdateInfo()
	{
		var client = http_client_factory_.CreateClient("SoftwareUpdateService");
		using var response = await client.GetAsync(update_info_url_);
		using var stream = await response.Content.ReadAsStreamAsync();
		using var stream_reader = new StreamReader(stream);
		using JsonTextReader reader = new(stream_reader);
		var serializer = new JsonSerializer();
		return
			serializer.Deserialize<SisInformationJson>(reader)
			?? throw new InvalidOperationException("Failed to get update information.");
	}

	/// <summary>
	/// Download the package.
	/// </summary>
	/// <param name="package_info">Package information</param>
	/// <param name="cancellation_token">Cancellation token</param>
	private async Task<string> DownloadPackageImpl(PackageInfo package_info, CancellationToken cancellation_token)
	{
		// Moving to Downloading first also means a second DownloadPackage call now throws, because
		// the state is no longer NewUpdateAvailable.
		CurrentState = new Downloading(0);
		var culture = system_info_provider_.GetCulture();
		// Only the exact culture name (for example "fr-CA") is tried before "en"; a parent culture
		// such as "fr" is never looked up.
		var package_url =
			package_info.PackageUrls.GetValueOrDefault(culture.Name)
			?? package_info.PackageUrls.GetValueOrDefault("en")
			?? throw new InvalidOperationException("No package URL for the current locale.");
		Directory.CreateDirectory(package_download_directory_path_);
		// A new GUID per download keeps every attempt in its own file, so nothing already on disk
		// is overwritten.
		var package_file_name = $"ScreenInStyleUpdate_{Guid.NewGuid()}.pkg";
		var package_path = Path.Combine(package_download_directory_path_, package_file_name);
		logger_.Info($"Downloading package from {package_url} to {package_file_name}");
		await DownloadFile(
			package_url,
			package_path,
			(int? progress) => { CurrentState = new Downloading(progress ?? 0); },
			cancellation_token);
		// A hash mismatch throws here, so the state never becomes WaittingForInstall; the rejected
		// file stays in the download directory until the next Start clears it.
		await CheckFileIntegrity(package_path, package_info.Sha256);
		return package_path;
	}

	/// <summary>
	/// Download a file.
	/// </summary>
	/// <param name="request_uri">File URL</param>
	/// <param name="save_path">Save path</param>
	/// <param name="on_progress">On progress callback</param>
	/// <param name="cancellation_token">Cancellation token</param>
	private async Task DownloadFile(
		string request_uri,
		string save_path,
		Action<int?> on_progress,
		CancellationToken cancellation_token)
	{
		var client = http_client_factory_.CreateClient();
		// ResponseHeadersRead streams the body instead of buffering it, which is what lets
		// progress be reported while reading.
		var response = await client.GetAsync(request_uri, HttpCompletionOption.ResponseHeadersRead, cancellation_token);
		response.EnsureSuccessStatusCode();
		var total_bytes = response.Content.Headers.ContentLength;
		using var content_stream = await response.Content.ReadAsStreamAsync();
		using var file_stream = new FileStream(save_path, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true);
		// With no Content-Length, progress stays at Downloading(0) until the end of the stream
		// reports 100.
		if (total_bytes == null)
		{
			on_progress(null);
		}
		long total_read = 0;
		var buffer = new byte[8192];
		for (int read; ;)
		{
			read = await content_stream.ReadAsync(buffer, 0, buffer.Length, cancellation_token);
			if (read == 0)
			{
				// 100 is reported at end of stream even when the length was unknown or the last
				// chunk rounded down.
				on_progress(100);
				break;
			}
			await file_stream.WriteAsync(buffer, 0, read, cancellation_token);
			total_read += read;
			if (total_bytes != null)
			{
				// The division is done in double to avoid integer truncation to 0; e.g. 4,096,000
				// of 8,192,000 bytes gives 50.
				var progress = (int)((double)total_read / total_bytes.Value * 100);
				on_progress(progress);
			}
			if (cancellation_token.IsCancellationRequested)
			{
				throw new OperationCanceledException("Download canceled.", cancellation_token);
			}
		}
	}

	/// <summary>
	/// Check downloaded package integrity.
	/// </summary>
	/// <param name="file_path">File path</param>
	/// <param name="expected_hash">Expected package hash (sha256)</param>
	private async Task CheckFileIntegrity(string file_path, string expected_hash)
	{
		using var sha256 = SHA256.Create();
		using var file_stream = new FileStream(file_path, FileMode.Open, FileAccess.Read, FileShare.Read, 8192, true);
		var hash_bytes = await sha256.ComputeHashAsync(file_stream);
		// Lowercase hex; the comparison below ignores case, so the server may publish the hash in
		// either case.
		var hash_string = string.Join("", hash_bytes.Select(b => $"{b:x2}"));
		if (hash_string.Equals(expected_hash, StringComparison.OrdinalIgnoreCase))
		{
			logger_.Info("Package integrity check passed.");
			return;
		}
		logger_.Error("Package integrity check failed.");
		throw new InvalidOperationException("Package integrity check failed.");
	}

	/// <summary>
	/// Exec installer
	/// </summary>
	/// <param name="package_file">Installer package path</param>
	private void ExecInstaller(string package_file)
	{
		logger_.Info("Start executing the installer: " + Path.GetFileName(package_file));
		var info = new ProcessStartInfo
		{
			FileName = package_file,
			WorkingDirectory = Path.GetDirectoryName(package_file),
			UseShellExecute = true
		};
		_ = Process.Start(info);
	}

	/// <summary>
	/// Check if the update information is for the current system.
	/// </summary>
	/// <param name="info">Update information</param>
	/// <returns>True if the update information is for the current system</returns>
	private bool IsTarget(UpdateInfo info)
	{
		var target = info.Target;
		var os = system_info_provider_.GetOsIdentifier();
		if (!target.OS.Equals(os, StringComparison.OrdinalIgnoreCase))
		{
			return false;
		}
		// A missing architecture list or version range matches every system.
		if (target.Architecures is not null)
		{
			var arch = system_info_provider_.GetArchitectureIdentifier();
			if (!target.Architecures.Exists(x => x.Equals(arch, StringComparison.OrdinalIgnoreCase)))
			{
				return false;
			}
		}
		if (target.VersionRange is not null)
		{
			var os_ver = system_info_provider_.GetOsVersion();
			// Both bounds are inclusive: an OS version equal to MinVersion or MaxVersion still
			// matches.
			if ((target.VersionRange.MinVersion is not null)
				&& os_ver < target.VersionRange.MinVersion)
			{
				return false;
			}
			if ((target.VersionRange.MaxVersion is not null)
				&& os_ver > target.VersionRange.MaxVersion)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Show update notification.
	/// </summary>
	private void ShowUpdateNotification()
	{
		try
		{
			notification_service_.ShowNotification(new NotificationData(
				AppStrings.softwareUpdateNotificationTitle,
				AppStrings.updateStatusNewUpdateAvailable,
				update_notification_id_));
		}
		catch { }
	}

	/// <summary>
	/// Remove update notification.
	/// </summary>
	private void RemoveUpdateNotification()
	{
		try
		{
			notification_service_.RemoveDeliveredNotifications([update_notification_id_]);
		}
		catch { }
	}

	/// <summary>
	/// Notification event handler.
	/// </summary>
	/// <param name="sender">Sender</param>
	/// <param name="notification">Notification</param>
	private void OnNotificationRespond(object? sender, NotificationData notification)
	{
		// The event fires for every notification the app delivers, so others are ignored.
		if (notification.Identifier != update_notification_id_)
		{
			return;
		}
		RemoveUpdateNotification();
		// The user may respond after the state has already moved on; then the wizard is not
		// started.
		if (CurrentState is NewUpdateAvailable)
		{
			StartUpdateWizard();
		}
	}

	/// <summary>
	/// Logger for this class
	/// </summary>
	private static readonly ILogger logger_ = LogManager.GetCurrentClassLogger();

	#endregion

	/// <summary>
	/// SystemInfoProvider
	/// </summary>
	private readonly ISystemInfoProvider system_info_provider_;

	/// <summary>
	/// CurrentState
	/// </summary>
	private SoftwareUpdateState CurrentState_ = new Idle();

	/// <summary>
	/// ScreenInStyle settings service
	/// </summary>
	private readonly IAppSettingsService settings_service_;

	/// <summary>
	/// Notification manager
	/// </summary>
	private readonly ILocalNotificationService notification_service_;

	/// <summary>
	/// Notification ID
	/// </summary>
	private readonly string update_notification_id_ = "swup_new_update";

	/// <summary>
	/// HttpClientFactory
	/// </summary>
	private readonly IHttpClientFactory http_client_factory_;

	/// <summary>
	/// Update wizard manager
	/// </summary>
	private readonly ISoftwareUpdateWizardManager swup_wizard_manager_;

	/// <summary>
	/// Update check URL
	/// </summary>
	private readonly string update_info_url_;

	/// <summary>
	/// Auto check delay
	/// </summary>
	private readonly TimeSpan auto_check_delay_;

	/// <summary>
	/// Temporary directory for package download
	/// </summary>
	private readonly string package_download_directory_path_;

	/// <summary>
	/// Service started flag
	/// </summary>
	private bool started_;
}
