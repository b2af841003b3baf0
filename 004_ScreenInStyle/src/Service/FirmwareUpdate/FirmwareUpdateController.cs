/*
 * Schedules firmware checks for the products of connected monitors and runs a chosen update on
 * those monitors one at a time. A one-minute timer, throttled monitor-change events and
 * RequestCheck all start an evaluation, and an Interlocked flag lets only one run at a time. Each
 * evaluation builds a plan of due products, clears old selections, then calls CheckProduct for
 * each product, which resolves a manifest, picks one package and stores it in _selectedPackages.
 * StartUpdate takes a stored selection, revalidates it, caches the package file and updates the
 * matching monitors in sequence, reporting progress through SetState and StateChanged. _lock
 * guards the current state, the selections and the update flag, while _runtimeStates keeps
 * in-memory due and retry times next to the persisted check state.
 */
using ScreenInStyle.Models.Settings;
using ScreenInStyle.Libs.Emerror;
using ScreenInStyle.Libs.Firmware;
using ScreenInStyle.ViewModels.Shim;
using ScreenInStyleCommon.AppSettings;
using ScreenInStyleCommon.FirmwareUpdate;
using ScreenInStyleCommon.FirmwareUpdate.State;
using ScreenInStyleCommon.MonitorManagement;
using ScreenInStyleCommon.Types;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;

namespace ScreenInStyle.Service.FirmwareUpdate;

/// <summary>
/// Decides when each product is checked, keeps at most one pending package per product, and drives
/// one update execution at a time through a small state machine (Idle, UpdateAvailable, Updating,
/// Completed, Failed).
/// </summary>
internal class FirmwareUpdateController : IFirmwareUpdateService
{
    /// <summary>
    /// Persisted per-product check state (last check, manifest fetch time, snooze). It is read by
    /// product code and written back as a modified copy with `with`.
    /// </summary>
    private readonly IFirmwareUpdateStateStore _stateStore;
    private readonly IUpdater _updater;
    private readonly IMonitorService _monitorService;
    private readonly IClock _clock;
    private readonly IFirmwareUpdateCache _cache;
    private readonly MonitorDetectionSuppressionState _monitorDetectionSuppressionState;
    /// <summary>
    /// Pause before every monitor after the first during one update run; three seconds unless the
    /// constructor is given another value.
    /// </summary>
    private readonly TimeSpan _interMonitorStabilizationDelay;
    /// <summary>
    /// Consulted before every evaluation and before clearing stale candidates; when it returns
    /// true, both are skipped and existing selections stay.
    /// </summary>
    private readonly Func<bool> _isUpdateCheckSuppressed;
    private readonly Random _random = new();
    /// <summary>
    /// Random source handed to RetryBackoffCalculator; it can be replaced through the constructor
    /// so backoff values are predictable.
    /// </summary>
    private readonly Func<int, int, int> _nextInt;
    /// <summary>
    /// Guards _currentState, _selectedPackages, _started, _updateExecutionInProgress and the
    /// state-store calls made inside lock blocks.
    /// </summary>
    private readonly object _lock = new();
    /// <summary>
    /// 0 while no evaluation runs, 1 while one does; changed only through
    /// Interlocked.CompareExchange and Volatile.Write, never under _lock.
    /// </summary>
    private int _evaluationInProgress;
    /// <summary>
    /// True from TryBeginUpdate until the finally block of StartUpdate; while set, evaluations and
    /// a second StartUpdate return without work.
    /// </summary>
    private bool _updateExecutionInProgress;
    private readonly CentrallyManagedFirmwareUpdateSettings _firmwareUpdateSettings;
    private readonly IObservableSetting _settingsChangeSource;
    /// <summary>
    /// Settings values last handled by OnSettingsChanged, compared by record value equality to tell
    /// whether a change notification changed anything.
    /// </summary>
    private FirmwareUpdateSettingsSnapshot _appliedSettings;
    /// <summary>
    /// Per-product due time, retry time, failure count and jitter. Evaluations read and write it
    /// outside _lock, relying on the _evaluationInProgress slot instead.
    /// </summary>
    private readonly Dictionary<string, ProductRuntimeState> _runtimeStates = new();
    private readonly IScheduler _scheduler;
    private IDisposable? _periodicTimerSubscription;
    private IDisposable? _monitorChangeSubscription;
    private IDisposable? _settingsChangeSubscription;
    private bool _started;
    /// <summary>
    /// One offset of 0 to 599 seconds chosen at Start and copied into every runtime state, so all
    /// products share the same shift of their due times.
    /// </summary>
    private int _jitterSeconds;
    private FirmwareUpdateState _currentState = new Idle();
    /// <summary>
    /// The package currently offered for each product code; an entry is added by CheckProduct and
    /// removed by NoUpdate, no candidates, stale clearing or the end of StartUpdate.
    /// </summary>
    private readonly Dictionary<string, SelectedPackageState> _selectedPackages = new();

    /// <summary>
    /// Optional arguments fall back to the default scheduler, a three-second stabilization delay, a
    /// predicate that never suppresses checks, and Random.Next(min, max) with an exclusive upper
    /// bound.
    /// </summary>
    public FirmwareUpdateController(
        IFirmwareUpdateStateStore stateStore,
        IUpdater updater,
        IMonitorService monitorService,
        IClock clock,
        CentrallyManagedFirmwareUpdateSettings firmwareUpdateSettings,
        IObservableSetting settingsChangeSource,
        IFirmwareUpdateCache cache,
        MonitorDetectionSuppressionState monitorDetectionSuppressionState,
        IScheduler? scheduler = null,
        Func<int, int, int>? nextInt = null,
        TimeSpan? interMonitorStabilizationDelay = null,
        Func<bool>? isUpdateCheckSuppressed = null)
    {
        _stateStore = stateStore;
        _updater = updater;
        _monitorService = monitorService;
        _clock = clock;
        _scheduler = scheduler ?? Scheduler.Default;
        _firmwareUpdateSettings = firmwareUpdateSettings;
        _settingsChangeSource = settingsChangeSource;
        _cache = cache;
        _monitorDetectionSuppressionState = monitorDetectionSuppressionState;
        _interMonitorStabilizationDelay = interMonitorStabilizationDelay ?? TimeSpan.FromSeconds(3);
        _isUpdateCheckSuppressed = isUpdateCheckSuppressed ?? (() => false);
        _nextInt = nextInt ?? _random.Next;
        // The snapshot is taken again in Start, so settings changed between construction and Start
        // are not treated as a change.
        _appliedSettings = FirmwareUpdateSettingsSnapshot.Create(_firmwareUpdateSettings);
    }

    /// <summary>
    /// Raised from SetState on whatever thread changed the state, sometimes while _lock is held, so
    /// handlers run synchronously inside that call.
    /// </summary>
    public event EventHandler<FirmwareUpdateState>? StateChanged;

    public FirmwareUpdateState CurrentState
    {
        get
        {
            lock (_lock)
            {
                return _currentState;
            }
        }
    }

    /// <summary>
    /// Only the first call after construction or Stop does anything; _started is claimed under the
    /// lock, so two concurrent calls cannot both initialize.
    /// </summary>
    public void Start()
    {
        lock (_lock)
        {
            if (_started) return;
            _started = true;
        }

        // Next(0, 600) has an exclusive upper bound, giving 0 to 599 seconds; it must be set
        // before InitializeRuntimeStates, which copies it into each runtime state.
        _jitterSeconds = _random.Next(0, 600);
        Logger.Info($"FirmwareUpdateController started. Jitter={_jitterSeconds}s");
        _appliedSettings = FirmwareUpdateSettingsSnapshot.Create(_firmwareUpdateSettings);

        // Runtime states are rebuilt from the store before any subscription or the timer exists,
        // so the first trigger finds due times already computed.
        InitializeRuntimeStates();
        _cache.CleanupExpiredCache();
        SubscribeMonitorChanges();
        SubscribeSettingsChanges();

        // The first tick comes 30 to 60 seconds after Start (Next(30, 61)), then every minute;
        // each tick only evaluates products whose due or retry time has passed.
        var initialDelay = TimeSpan.FromSeconds(_random.Next(30, 61));
        _periodicTimerSubscription = Observable.Timer(initialDelay, TimeSpan.FromMinutes(1), _scheduler)
            .Subscribe(_ => OnTimerTick());
    }

    /// <summary>
    /// Disposes the timer and both subscriptions so no new evaluation is started, and later
    /// evaluations return at IsStarted; runtime states, selections and an update already running
    /// are left as they are.
    /// </summary>
    public void Stop()
    {
        lock (_lock)
        {
            if (!_started) return;
            _started = false;
        }

        _periodicTimerSubscription?.Dispose();
        _periodicTimerSubscription = null;

        _monitorChangeSubscription?.Dispose();
        _monitorChangeSubscription = null;

        _settingsChangeSubscription?.Dispose();
        _settingsChangeSubscription = null;

        Logger.Info("FirmwareUpdateController stopped.");
    }

    public IReadOnlyList<ProductUpdateInfo> GetProductStates()
    {
        lock (_lock)
        {
            return GetProductStatesInternal();
        }
    }

    /// <summary>
    /// Returns the newest LastCheckAtUtc over all stored products, or null when none has one; the
    /// cast to DateTime? makes FirstOrDefault yield null rather than DateTime.MinValue on an empty
    /// sequence.
    /// </summary>
    public DateTime? GetLatestCheckAtUtc()
    {
        lock (_lock)
        {
            return _stateStore.LoadAll()
                .Select(entry => entry.Item2.LastCheckAtUtc)
                .Where(value => value.HasValue)
                .Select(value => value!.Value)
                .OrderByDescending(value => value)
                .Cast<DateTime?>()
                .FirstOrDefault();
        }
    }

    /// <summary>
    /// Runs a Manual evaluation on the thread pool, which forces a manifest refresh and ignores due
    /// times and CheckInterval.None. If another evaluation already holds the slot, the task
    /// completes without checking anything.
    /// </summary>
    public Task RequestCheck()
    {
        return Task.Run(() => ExecuteEvaluation(EvaluationTrigger.Manual));
    }

    /// <summary>
    /// The early return comes before the try, so the finally block that clears the selection and
    /// the update flag runs only when TryBeginUpdate has claimed the execution. Every later exit,
    /// success, failure state or exception, removes this product's selection, so it is offered
    /// again only after a later evaluation selects it.
    /// </summary>
    public async Task StartUpdate(string productCode)
    {
        if (!TryBeginUpdate(productCode, out var selected) || selected is null) return;

        Logger.Info($"Starting firmware update for {productCode}. " +
                    $"package={selected.Package.Firmware.File}, monitors={selected.TargetMonitors.Count}, " +
                    $"currentVersions={BuildCurrentVersionSummary(selected.TargetMonitors)}, " +
                    $"newVersion={selected.NewVersion}");
        try
        {
            // Pre-validation and package preparation set a Failed state themselves and return
            // null; the caller just stops, and the finally block still releases the execution.
            var monitors = await PreValidateSelectedPackageAsync(productCode, selected);
            if (monitors is null) return;

            var cachedPath = await PrepareEfw2Async(productCode, selected);
            if (cachedPath is null) return;

            var updateResult = await RunUpdateCoreAsync(productCode, monitors, cachedPath, selected.NewVersion);

            // Completed is set even when some or all monitors failed; the per-monitor outcome is
            // in the summary's Overall value and Details.
            SetState(new Completed(productCode, updateResult));
        }
        catch (Exception ex)
        {
            Logger.Error($"Unexpected error during StartUpdate for {productCode}: {ex.Message}", ex);
            SetState(new Failed(productCode, ProductUpdateFailureReason.InternalError, ex.Message));
        }
        finally
        {
            RemoveSelectedPackage(productCode);
            EndUpdateExecution();
        }
    }

    /// <summary>
    /// Reading the selection and setting _updateExecutionInProgress happen in one lock block, so of
    /// two concurrent calls exactly one proceeds. A busy controller leaves the state untouched,
    /// while a missing selection is reported as Failed with InternalError.
    /// </summary>
    private bool TryBeginUpdate(string productCode, out SelectedPackageState? selected)
    {
        lock (_lock)
        {
            if (_updateExecutionInProgress)
            {
                Logger.Warn("Another update is already in progress.");
                selected = null;
                return false;
            }
            if (!_selectedPackages.TryGetValue(productCode, out var current) || current is null)
            {
                Logger.Warn($"No update available for {productCode}.");
                selected = null;
                SetState(new Failed(productCode, ProductUpdateFailureReason.InternalError, "No update available"));
                return false;
            }
            _updateExecutionInProgress = true;
            selected = current;
            return true;
        }
    }

    /// <summary>
    /// Repeats the check work against current data before anything is written: the manifest is
    /// resolved again without forcing a refresh, monitors and device versions are read again, and
    /// only monitors whose candidate package matches the stored one by file name and SHA-256 are
    /// returned. The result can hold fewer monitors than the selection's TargetMonitors, but it is
    /// never empty.
    /// </summary>
    private async Task<List<IEvsatorMonitor>?> PreValidateSelectedPackageAsync(
        string productCode, SelectedPackageState selected)
    {
        Logger.Info($"Starting pre-validation for {productCode}. " +
                    $"package={selected.Package.Firmware.File}, targetMonitors={selected.TargetMonitors.Count}, " +
                    $"currentVersions={BuildCurrentVersionSummary(selected.TargetMonitors)}");
        var manifestResult = await _cache.ResolveManifestAsync(productCode, forceRefresh: false);
        if (manifestResult.Status == ManifestResolutionStatus.Failure)
        {
            Logger.Warn($"Pre-validation: manifest resolution failed for {productCode}.");
            SetState(new Failed(productCode, ProductUpdateFailureReason.FileAccessError, "Manifest resolution failed"));
            return null;
        }
        if (manifestResult.Status == ManifestResolutionStatus.NoUpdate)
        {
            Logger.Warn($"Pre-validation: manifest resolution returned NoUpdate for {productCode}.");
            SetState(new Failed(productCode, ProductUpdateFailureReason.FileAccessError, "Manifest resolution returned NoUpdate"));
            return null;
        }
        var manifest = manifestResult.Manifest;

        var monitors = GetMonitorsForProduct(productCode);
        if (monitors.Count == 0)
        {
            Logger.Warn($"Pre-validation: no connected monitors for {productCode}.");
            SetState(new Failed(productCode, ProductUpdateFailureReason.TargetMonitorNotFound, "No connected monitors"));
            return null;
        }

        var monitorCandidates = CollectMonitorPackageCandidates(manifest, monitors);
        if (monitorCandidates.Count == 0)
        {
            Logger.Warn($"Pre-validation: no applicable candidates for {productCode} after revalidation.");
            SetState(new Failed(productCode, ProductUpdateFailureReason.TargetMonitorNotFound, "No applicable candidates after revalidation"));
            return null;
        }

        // Packages are compared by value through IsSamePackage rather than by reference, because
        // the resolved manifest can hold new PackageEntry objects that differ from the stored one.
        var selectedCandidates = monitorCandidates
            .Where(candidate => IsSamePackage(candidate.Package, selected.Package))
            .ToList();
        if (selectedCandidates.Count == 0)
        {
            Logger.Warn($"Pre-validation: originally selected package not found in revalidated candidates for {productCode}.");
            SetState(new Failed(productCode, ProductUpdateFailureReason.ContentValidationError, "Selected package not found in manifest after revalidation"));
            return null;
        }

        Logger.Info($"Pre-validation succeeded for {productCode}. " +
                    $"package={selected.Package.Firmware.File}, matchedMonitors={selectedCandidates.Count}, " +
                    $"currentVersions={BuildCurrentVersionSummary(selectedCandidates)}");
        return selectedCandidates.Select(candidate => candidate.Monitor).ToList();
    }

    /// <summary>
    /// Ensures the selected package file is in the cache and returns its path; a null path becomes
    /// a Failed state with FileAccessError.
    /// </summary>
    private async Task<string?> PrepareEfw2Async(string productCode, SelectedPackageState selected)
    {
        var cachedPath = await _cache.EnsureEfw2CachedAsync(productCode, selected.Package);
        if (cachedPath is null)
        {
            Logger.Warn($"EFW2 cache unavailable for {productCode}.");
            SetState(new Failed(productCode, ProductUpdateFailureReason.FileAccessError, "EFW2 cache unavailable"));
            return null;
        }
        Logger.Info($"EFW2 cache is ready for {productCode}. " +
                    $"package={selected.Package.Firmware.File}, file={Path.GetFileName(cachedPath)}");
        return cachedPath;
    }

    /// <summary>
    /// Precondition: monitors is non-empty, as PreValidateSelectedPackageAsync guarantees, since
    /// monitors[0] is read for the first progress state. Monitors are updated strictly one after
    /// another, and each result is appended to monitorResults, so the list passed to a monitor
    /// holds the results of the monitors before it.
    /// </summary>
    private async Task<UpdateResultSummary> RunUpdateCoreAsync(
        string productCode, List<IEvsatorMonitor> monitors, string cachedPath, string newVersion)
    {
        var monitorResults = new List<MonitorResult>();
        var totalMonitors = monitors.Count;
        var initialMonitorIdentifier = BuildMonitorIdentifier(monitors[0]);
        Logger.Info($"Running firmware update for {productCode}. monitors={totalMonitors}, packageFile={Path.GetFileName(cachedPath)}, newVersion={newVersion}");
        // This first Updating state has no completed results; later states pass the growing
        // monitorResults list. MonitorProgress indexes are zero-based, while MonitorResult numbers
        // start at one.
        SetState(new Updating(productCode, new UpdateProgress(
            totalMonitors,
            new MonitorProgress(0, initialMonitorIdentifier, UpdatePhase.Transferring, TransferPercent: 0),
            null)));

        for (var i = 0; i < monitors.Count; i++)
        {
            var monitorResult = await UpdateSingleMonitorAsync(
                productCode, monitors[i], i, totalMonitors, cachedPath, monitorResults);
            monitorResults.Add(monitorResult);
        }

        var updateResult = BuildUpdateSummary(newVersion, monitorResults);
        Logger.Info($"Firmware update finished for {productCode}. " +
                    $"overall={updateResult.Overall}, succeeded={updateResult.Details.Count(result => result.Succeeded)}, " +
                    $"failed={updateResult.Details.Count(result => !result.Succeeded)}");
        return updateResult;
    }

    /// <summary>
    /// Returns a MonitorResult instead of throwing for every failure, so one bad monitor does not
    /// stop the rest of the loop. A null error means success, and the result number is monitorIndex
    /// + 1.
    /// </summary>
    private async Task<MonitorResult> UpdateSingleMonitorAsync(
        string productCode,
        IEvsatorMonitor monitor,
        int monitorIndex,
        int totalMonitors,
        string cachedPath,
        List<MonitorResult> completedResults)
    {
        var monitorIdentifier = BuildMonitorIdentifier(monitor);
        try
        {
            // Both waits run before the handle is read: the fixed delay lets the previously
            // updated monitor settle, and the idle wait keeps the update from racing a detection
            // pass. Only the idle wait has a 30-second cancellation, which lands in the catch
            // below.
            await WaitForInterMonitorStabilizationAsync(monitorIndex);
            await WaitForMonitorDetectionIdleBeforeMonitorAsync();
        }
        catch (OperationCanceledException)
        {
            Logger.Warn($"Timed out waiting for monitor detection before updating monitor {monitorIndex + 1} of {productCode}: {monitorIdentifier.DisplayName}");
            return new MonitorResult(monitorIndex + 1, monitorIdentifier,
                new MonitorUpdateError(MonitorUpdateErrorCode.MonitorUnavailable,
                    MonitorUpdateErrorStage.Precheck, null, "Monitor detection did not finish before starting update"));
        }

        Logger.Info($"Starting firmware update for monitor {monitorIndex + 1}/{totalMonitors} of {productCode}: {monitorIdentifier.DisplayName}");
        var monitorHandle = monitor.GetMonitorHandle();
        if (monitorHandle == IntPtr.Zero)
        {
            Logger.Warn($"Monitor {monitor.Serial} handle unavailable, skipping.");
            return new MonitorResult(monitorIndex + 1, monitorIdentifier,
                new MonitorUpdateError(MonitorUpdateErrorCode.MonitorUnavailable,
                    MonitorUpdateErrorStage.Precheck, null, "Monitor handle unavailable"));
        }

        var monitorHandleInfo = new MonitorHandle(monitor.Serial, monitor.Product, monitorHandle);

        // Example: 512 of 2048 bytes sent gives 512 * 100 / 2048 = 25 percent; a TotalBytes of
        // zero reports 0 instead of dividing by zero. Progress<T> runs this on the
        // SynchronizationContext captured at construction, or on the thread pool when none is
        // present.
        var transferProgress = new Progress<TransferProgress>(p =>
        {
            var pct = p.TotalBytes > 0 ? (int)(p.TransferredBytes * 100 / p.TotalBytes) : 0;
            SetState(new Updating(productCode, new UpdateProgress(
                TotalMonitors: totalMonitors,
                Current: new MonitorProgress(monitorIndex, monitorIdentifier, UpdatePhase.Transferring, pct),
                CompletedResults: completedResults)));
        });

        SetState(new Updating(productCode, new UpdateProgress(
            TotalMonitors: totalMonitors,
            Current: new MonitorProgress(monitorIndex, monitorIdentifier, UpdatePhase.Transferring, TransferPercent: 0),
            CompletedResults: completedResults)));
        try
        {
            // Monitor detection is suppressed while the firmware is sent, and the token is
            // disposed when the using scope ends, on every path out of the try.
            using var monitorDetectionSuppressionToken = _monitorDetectionSuppressionState.Suppress();
            var firmwareUpdateResult = await _updater.UpdateFirmwareAsync(
                monitorHandleInfo,
                cachedPath,
                transferProgress,
                async (serial, product, ct) =>
                {
                    monitorDetectionSuppressionToken.Dispose();
                    SetState(new Updating(productCode, new UpdateProgress(
                        TotalMonitors: totalMonitors,
                        Current: new MonitorProgress(monitorIndex, monitorIdentifier, UpdatePhase.WaitingForReboot, null),
                        CompletedResults: completedResults)));
                    return await PollForMonitorReconnect(serial, product, ct);
                },
                TransferOptions.None,
                default);

            // Any status other than Succeeded, including Canceled, is mapped to an error by
            // CreateMonitorUpdateError.
            if (firmwareUpdateResult.Status == ExecutionStatus.Succeeded)
            {
                // Verifying is reported only after the updater has already returned success; the
                // next monitor's Transferring state or the Completed state then replaces it.
                SetState(new Updating(productCode, new UpdateProgress(
                    TotalMonitors: totalMonitors,
                    Current: new MonitorProgress(monitorIndex, monitorIdentifier, UpdatePhase.Verifying, null),
                    CompletedResults: completedResults)));
                Logger.Info($"Firmware update completed for monitor {monitorIndex + 1}/{totalMonitors} of {productCode}: {monitorIdentifier.DisplayName}");
                return new MonitorResult(monitorIndex + 1, monitorIdentifier, null);
            }

            var error = CreateMonitorUpdateError(firmwareUpdateResult);
            Logger.Warn($"Firmware update failed for monitor {monitorIndex + 1}/{totalMonitors} of {productCode}: {monitorIdentifier.DisplayName}, code={error.Code}, stage={error.Stage}, detail={error.Detail}");
            return new MonitorResult(monitorIndex + 1, monitorIdentifier, error);
        }
        catch (OperationCanceledException)
        {
            Logger.Info($"Firmware update canceled while updating monitor {monitor.Serial}.");
            return new MonitorResult(monitorIndex + 1, monitorIdentifier,
                new MonitorUpdateError(MonitorUpdateErrorCode.Canceled,
                    MonitorUpdateErrorStage.None, null, "Operation canceled"));
        }
        catch (Exception ex)
        {
            // The detail keeps the exception type name, for example "IOException: message",
            // because the UI receives only the MonitorUpdateError and not the exception.
            Logger.Error($"Unexpected error updating monitor {monitor.Serial}: {ex.Message}", ex);
            var exceptionName = ex.GetType().Name;
            return new MonitorResult(monitorIndex + 1, monitorIdentifier,
                new MonitorUpdateError(MonitorUpdateErrorCode.UnexpectedError, MonitorUpdateErrorStage.None, null, $"{exceptionName}: {ex.Message}"));
        }
    }

    /// <summary>
    /// No wait before the first monitor, and none when the delay is zero or negative. The timer
    /// runs on _scheduler, so a test scheduler controls the time.
    /// </summary>
    private async Task WaitForInterMonitorStabilizationAsync(int monitorIndex)
    {
        if (monitorIndex == 0 || _interMonitorStabilizationDelay <= TimeSpan.Zero)
            return;

        await Observable.Timer(_interMonitorStabilizationDelay, _scheduler).ToTask();
    }

    /// <summary>
    /// The CancellationTokenSource cancels after 30 seconds, so a detection pass that never becomes
    /// idle surfaces as OperationCanceledException to UpdateSingleMonitorAsync.
    /// </summary>
    private async Task WaitForMonitorDetectionIdleBeforeMonitorAsync()
    {
        using var cancellation = new CancellationTokenSource(TimeSpan.FromSeconds(30));
        await _monitorService.WaitForMonitorDetectionIdleAsync(cancellation.Token);
    }

    /// <summary>
    /// Canceled takes precedence over FailureReason. Otherwise the native error code, when present,
    /// becomes the uint detail, and each known FailureReason maps to its own error code with the
    /// enum name as text; any other reason becomes UnexpectedError, with "Unknown error" for None.
    /// </summary>
    private static MonitorUpdateError CreateMonitorUpdateError(ExecutionResult result)
    {
        if (result.Status == ExecutionStatus.Canceled)
            return new MonitorUpdateError(
                MonitorUpdateErrorCode.Canceled,
                result.FailureStage,
                null,
                "Execution canceled");

        var detail = result.NativeErrorCode.HasValue
            ? (uint?)result.NativeErrorCode.Value
            : null;

        return result.FailureReason switch
        {
            FailureReason.MonitorNotSupported => new MonitorUpdateError(
                MonitorUpdateErrorCode.MonitorNotSupported, result.FailureStage, detail, nameof(FailureReason.MonitorNotSupported)),
            FailureReason.EfwLoadFailed => new MonitorUpdateError(
                MonitorUpdateErrorCode.PackageLoadFailed, result.FailureStage, detail, nameof(FailureReason.EfwLoadFailed)),
            FailureReason.ApplicabilityMismatch => new MonitorUpdateError(
                MonitorUpdateErrorCode.PackageNotApplicable, result.FailureStage, detail, nameof(FailureReason.ApplicabilityMismatch)),
            FailureReason.ReconnectTimeout => new MonitorUpdateError(
                MonitorUpdateErrorCode.ReconnectTimeout, result.FailureStage, detail, nameof(FailureReason.ReconnectTimeout)),
            FailureReason.NativeError => new MonitorUpdateError(
                MonitorUpdateErrorCode.DeviceUpdateFailed, result.FailureStage, detail, nameof(FailureReason.NativeError)),
            _ => new MonitorUpdateError(
                MonitorUpdateErrorCode.UnexpectedError, result.FailureStage, detail,
                result.FailureReason == FailureReason.None ? "Unknown error" : result.FailureReason.ToString()),
        };
    }

    /// <summary>
    /// Example: three results with one failure give PartiallyFailed, three failures give AllFailed.
    /// An empty list would make both All checks true and yield AllSucceeded, but RunUpdateCoreAsync
    /// always passes at least one result.
    /// </summary>
    private static UpdateResultSummary BuildUpdateSummary(string newVersion, IReadOnlyList<MonitorResult> monitorResults)
    {
        var allSucceeded = monitorResults.All(r => r.Succeeded);
        var noneSucceeded = monitorResults.All(r => !r.Succeeded);
        var overall = allSucceeded ? OverallResult.AllSucceeded :
                            noneSucceeded ? OverallResult.AllFailed : OverallResult.PartiallyFailed;
        return new UpdateResultSummary(newVersion, overall, monitorResults.ToList());
    }

    private void RemoveSelectedPackage(string productCode)
    {
        lock (_lock)
        {
            _selectedPackages.Remove(productCode);
        }
    }

    private void EndUpdateExecution()
    {
        lock (_lock)
        {
            _updateExecutionInProgress = false;
        }
    }

    /// <summary>
    /// Persists a snooze 24 hours from the injected clock without removing the selection;
    /// GetProductStatesInternal compares it with the clock to set IsSnoozed, and UpdateOverallState
    /// publishes the changed flag.
    /// </summary>
    public void SnoozeUpdate(string productCode)
    {
        var existing = _stateStore.Load(productCode) ?? new ProductCheckState();
        var snoozeUntil = _clock.UtcNow.AddHours(24);
        var updated = existing with { SnoozeUntilUtc = snoozeUntil };
        _stateStore.Save(productCode, updated);
        Logger.Info($"Snoozed update for {productCode} until {snoozeUntil:u}");

        UpdateOverallState();
    }

    /// <summary>
    /// Only a Completed or Failed result can be dismissed. After the reset to Idle,
    /// UpdateOverallState can move straight on to UpdateAvailable if other selections remain.
    /// </summary>
    public void DismissResult()
    {
        lock (_lock)
        {
            if (_currentState is not (Completed or Failed))
            {
                Logger.Debug("DismissResult called but state is not Completed/Failed. Ignoring.");
                return;
            }
            SetState(new Idle());
        }

        UpdateOverallState();
    }

    /// <summary>
    /// Builds runtime states only for products already in the store. Failure counts and retry times
    /// start empty, so backoff is not carried across a restart. Example: if the interval spans 24
    /// hours, a last check at 08:00 and a jitter of 300 seconds put the next due time at 08:05 the
    /// next day. Products first seen later get an entry from EnsureRuntimeStates instead.
    /// </summary>
    private void InitializeRuntimeStates()
    {
        var checkInterval = _firmwareUpdateSettings.CheckInterval;
        IReadOnlyList<(string ProductCode, ProductCheckState State)> states;
        lock (_lock)
        {
            states = _stateStore.LoadAll();
        }

        var now = _clock.UtcNow;

        foreach (var (productCode, state) in states)
        {
            var runtime = new ProductRuntimeState
            {
                NextRetryAtUtc = null,
                JitterSeconds = _jitterSeconds,
                FailureCount = 0,
            };

            if (state.LastCheckAtUtc.HasValue)
            {
                var checkIntervalSpan = checkInterval.ToTimeSpan();
                runtime.NextDueAtUtc = CalculateNextDueAtUtc(state.LastCheckAtUtc.Value, checkInterval, runtime.JitterSeconds);
                // The manifest expiry is set only when a fetch time is stored and the interval is
                // positive, so a zero interval leaves it unset.
                if (state.ManifestFetchedAtUtc.HasValue && checkIntervalSpan > TimeSpan.Zero)
                    runtime.ManifestExpiresAtUtc = state.ManifestFetchedAtUtc.Value.Add(checkIntervalSpan);
            }
            else
            {
                runtime.NextDueAtUtc = now; // 初回起動: 即時チェック
            }

            _runtimeStates[productCode] = runtime;
        }
    }

    private void OnTimerTick()
    {
        ExecuteEvaluation(EvaluationTrigger.Timer);
    }

    /// <summary>
    /// Each MonitorsChanged event clears stale candidates at once through Do, while Throttle delays
    /// the evaluation until 30 seconds pass without another event. Example: events at 0, 10 and 20
    /// seconds clear three times but evaluate once, at 50 seconds.
    /// </summary>
    private void SubscribeMonitorChanges()
    {
        _monitorChangeSubscription = Observable
            .FromEventPattern(h => _monitorService.MonitorsChanged += h, h => _monitorService.MonitorsChanged -= h)
            .Do(_ => ClearStaleUpdateCandidates())
            .Throttle(MonitorChangeDelay, _scheduler)
            .Subscribe(_ =>
            {
                ExecuteEvaluation(EvaluationTrigger.MonitorChange);
            });
    }

    private void SubscribeSettingsChanges()
    {
        // ObserveOn moves the handler onto _scheduler, so OnSettingsChanged does not run on the
        // thread that raised the notification.
        _settingsChangeSubscription = _settingsChangeSource.SettingChangedAsObservable()
            .ObserveOn(_scheduler)
            .Subscribe(_ => OnSettingsChanged());
    }

    /// <summary>
    /// _appliedSettings is replaced before the in-progress check, so a change that arrives during
    /// an update is not replayed afterwards. Later evaluations still read the live settings object,
    /// but the runtime states keep their old due times until another real change. When RootUri
    /// changes, the cache is invalidated before runtime states and selections are rebuilt.
    /// </summary>
    private void OnSettingsChanged()
    {
        var newSettings = FirmwareUpdateSettingsSnapshot.Create(_firmwareUpdateSettings);
        var oldSettings = _appliedSettings;
        _appliedSettings = newSettings;

        if (newSettings == oldSettings) return;

        if (IsUpdateExecutionInProgress())
        {
            Logger.Error("Firmware update settings changed while update is in progress. " +
                         "Applying new settings to future evaluations only.");
            return;
        }

        if (newSettings.RootUri != oldSettings.RootUri)
        {
            Logger.Info("Firmware update RootUri changed. Invalidating all cache.");
            _cache.InvalidateAllCache();
        }

        ReinitializeRuntimeStates();
        ClearStaleUpdateCandidates();

        // Both branches only log; candidates were cleared just above, and CreateEvaluationPlan
        // returns null while the feature is disabled.
        if (!newSettings.Enabled)
        {
            Logger.Info("Firmware update disabled. Clearing all update candidates and resetting states.");
        }
        else
        {
            Logger.Info("Firmware update settings changed. Rescheduling update checks with the new settings.");
        }
    }

    private void ReinitializeRuntimeStates()
    {
        // Takes the evaluation slot so no evaluation reads the runtime states while they are rebuilt.
        SpinWait.SpinUntil(() => Interlocked.CompareExchange(ref _evaluationInProgress, 1, 0) == 0);
        try
        {
            lock (_lock)
            {
                _runtimeStates.Clear();
            }
            InitializeRuntimeStates();
        }
        finally
        {
            Volatile.Write(ref _evaluationInProgress, 0);
        }
    }

    /// <summary>
    /// Drops every product's selection and returns to Idle from UpdateAvailable. A selection is
    /// kept while the state is Updating, Completed or Failed, and nothing happens while update
    /// checks are suppressed.
    /// </summary>
    private void ClearStaleUpdateCandidates()
    {
        if (_isUpdateCheckSuppressed())
        {
            Logger.Debug("Firmware update stale candidate clearing is skipped because update checks are suppressed.");
            return;
        }

        lock (_lock)
        {
            if (_currentState is Updating or Completed or Failed)
                return;

            _selectedPackages.Clear();
            if (_currentState is not Idle)
                SetState(new Idle());
        }
    }

    /// <summary>
    /// Lets one evaluation run at a time: a trigger that finds the slot taken is dropped, not
    /// queued. The checks run in order: started, no update running, checks not suppressed, then a
    /// non-empty plan. The slot is released in finally, even when evaluation throws.
    /// </summary>
    private void ExecuteEvaluation(EvaluationTrigger trigger)
    {
        if (Interlocked.CompareExchange(ref _evaluationInProgress, 1, 0) != 0)
        {
            Logger.Debug($"Firmware update evaluation is already running. trigger={trigger}");
            return;
        }

        try
        {
            if (!IsStarted()) return;

            if (IsUpdateExecutionInProgress())
            {
                Logger.Debug($"Firmware update evaluation is skipped because update is in progress. trigger={trigger}");
                return;
            }

            if (IsUpdateCheckSuppressed())
            {
                Logger.Debug($"Firmware update evaluation is skipped because update checks are suppressed. trigger={trigger}");
                return;
            }

            var plan = CreateEvaluationPlan(trigger);
            if (plan is null) return;

            // Runs only once a plan exists, so a skipped evaluation keeps the current selections.
            // Since every product's selection is cleared here, afterwards only products in this
            // plan can have one, rebuilt by CheckProduct.
            ClearStaleUpdateCandidates();
            Evaluate(plan);
        }
        finally
        {
            Volatile.Write(ref _evaluationInProgress, 0);
        }
    }

    private bool IsStarted()
    {
        lock (_lock)
        {
            return _started;
        }
    }

    private bool IsUpdateExecutionInProgress()
    {
        lock (_lock)
        {
            return _updateExecutionInProgress;
        }
    }

    private bool IsUpdateCheckSuppressed() => _isUpdateCheckSuppressed();

    /// <summary>
    /// Returns null, and nothing is checked, when the feature is off, when automatic checks are off
    /// for a non-Manual trigger, when RootUri is blank or when no connected product is due. A
    /// Manual trigger bypasses only the CheckInterval.None test.
    /// </summary>
    private EvaluationPlan? CreateEvaluationPlan(EvaluationTrigger trigger)
    {
        if (!_firmwareUpdateSettings.Enabled)
        {
            Logger.Debug($"Firmware update evaluation skipped because the feature is disabled. trigger={trigger}");
            return null;
        }

        var checkInterval = _firmwareUpdateSettings.CheckInterval;
        if (trigger is not EvaluationTrigger.Manual && checkInterval == CheckInterval.None)
        {
            Logger.Debug($"Firmware update evaluation skipped because automatic checks are disabled. trigger={trigger}");
            return null;
        }

        var rootUri = _firmwareUpdateSettings.RootUri;
        if (string.IsNullOrWhiteSpace(rootUri))
        {
            Logger.Debug($"Firmware update evaluation skipped because RootUri is empty. trigger={trigger}");
            return null;
        }

        var now = _clock.UtcNow;
        var connectedProductCodes = GetConnectedProductCodes();
        // Runtime states are added before filtering, because ShouldEvaluateProduct and
        // CheckProduct index _runtimeStates directly and would throw on a missing key.
        EnsureRuntimeStates(connectedProductCodes, now);
        var productCodes = connectedProductCodes
            .Where(productCode => ShouldEvaluateProduct(productCode, trigger, now, checkInterval))
            .ToList();

        if (productCodes.Count == 0)
        {
            Logger.Debug($"Firmware update evaluation skipped because no products are due. trigger={trigger}");
            return null;
        }

        Logger.Debug($"Firmware update evaluation planned. trigger={trigger}, products={productCodes.Count}, productCodes={string.Join(",", productCodes)}");
        return new EvaluationPlan(rootUri, checkInterval, productCodes, trigger);
    }

    /// <summary>
    /// New products become due at once; existing entries are never replaced, and entries of
    /// disconnected products stay.
    /// </summary>
    private void EnsureRuntimeStates(IEnumerable<string> productCodes, DateTime now)
    {
        foreach (var productCode in productCodes)
        {
            if (!_runtimeStates.ContainsKey(productCode))
            {
                _runtimeStates[productCode] = new ProductRuntimeState
                {
                    NextDueAtUtc = now,
                    JitterSeconds = _jitterSeconds,
                };
            }
        }
    }

    private bool ShouldEvaluateProduct(
        string productCode,
        EvaluationTrigger trigger,
        DateTime now,
        CheckInterval checkInterval)
    {
        // Manual and monitor-change triggers ignore due times and backoff; only timer ticks are
        // held back by them.
        if (trigger is EvaluationTrigger.Manual or EvaluationTrigger.MonitorChange) return true;

        var runtime = _runtimeStates[productCode];
        NormalizeTimerDeadlines(productCode, runtime, now, checkInterval);

        // A product inside its retry window is skipped even when its normal due time has passed.
        if (runtime.NextRetryAtUtc.HasValue &&
            now < runtime.NextRetryAtUtc.Value)
            return false;

        return now >= runtime.NextDueAtUtc;
    }

    /// <summary>
    /// A due time computed by CalculateNextDueAtUtc is never later than its base plus interval plus
    /// jitter, so one later than now plus the same sum can only come from a base in the future.
    /// Example: with a 24-hour interval and 120 seconds of jitter, a due time of 10:02 tomorrow and
    /// a clock now reading 09:00 today give a limit of 09:02 tomorrow, so the due time is reset to
    /// now. A shorter interval than the one used for the due time also passes this test.
    /// </summary>
    private void NormalizeTimerDeadlines(
        string productCode,
        ProductRuntimeState runtime,
        DateTime now,
        CheckInterval checkInterval)
    {
        var intervalStartedAt = now.Add(checkInterval.ToTimeSpan()).AddSeconds(runtime.JitterSeconds);
        if (runtime.NextDueAtUtc <= intervalStartedAt)
            return;

        Logger.Warn($"Detected clock rollback for {productCode}. " +
                    $"Resetting NextDueAtUtc from {runtime.NextDueAtUtc:u} to {now:u}.");
        runtime.NextDueAtUtc = now;
        runtime.NextRetryAtUtc = null;
    }

    /// <summary>
    /// Each CheckProduct is awaited synchronously on the evaluating thread, products one after
    /// another. An exception marks only that product as failed, and the overall state is published
    /// once after all products.
    /// </summary>
    private void Evaluate(EvaluationPlan plan)
    {
        foreach (var productCode in plan.ProductCodes)
        {
            var runtime = _runtimeStates[productCode];
            try
            {
                CheckProduct(productCode, plan.RootUri, plan.CheckInterval, plan.Trigger).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                Logger.Error($"CheckProduct failed for {productCode}: {ex.Message}", ex);
                HandleCheckFailure(productCode, runtime);
            }
        }

        UpdateOverallState();
    }

    /// <summary>1 商品分のチェック: manifest 取得、ApplicabilityMatcher で候補選定、ステート保存、次回チェック日時算出。</summary>
    private async Task CheckProduct(
        string productCode,
        string rootUri,
        CheckInterval checkInterval,
        EvaluationTrigger trigger)
    {
        var now = _clock.UtcNow;
        var runtime = _runtimeStates[productCode];

        Logger.Info($"Checking firmware update for {productCode}. trigger={trigger}");
        // The check time is saved before the manifest is fetched, so a failed check still counts
        // as a check for GetLatestCheckAtUtc and for the due time computed after a restart.
        SaveLastCheckAtUtc(productCode, now);

        // Only a Manual trigger forces a refresh; timer and monitor-change checks can be served
        // from the cache.
        var manifestResult = await _cache.ResolveManifestAsync(productCode, trigger == EvaluationTrigger.Manual);
        if (manifestResult.Status == ManifestResolutionStatus.Failure)
        {
            // A failure sets a backoff retry time but leaves NextDueAtUtc unchanged, so timer
            // ticks retry as soon as the backoff ends.
            HandleCheckFailure(productCode, runtime);
            return;
        }

        if (manifestResult.Status == ManifestResolutionStatus.NoUpdate)
        {
            lock (_lock)
            {
                _selectedPackages.Remove(productCode);
            }
            ScheduleNextCheck(productCode, runtime, checkInterval, now);
            return;
        }
        var manifest = manifestResult.Manifest;

        var monitors = GetMonitorsForProduct(productCode);
        if (monitors.Count == 0)
        {
            Logger.Info($"No connected monitors for {productCode}.");
            ScheduleNextCheck(productCode, runtime, checkInterval, now);
            return;
        }

        var monitorCandidates = CollectMonitorPackageCandidates(manifest, monitors);
        if (monitorCandidates.Count == 0)
        {
            Logger.Info($"No firmware update is needed for any connected monitor of {productCode}.");
            lock (_lock)
            {
                _selectedPackages.Remove(productCode);
            }
            ScheduleNextCheck(productCode, runtime, checkInterval, now);
            return;
        }

        // Only one package is offered per cycle. Example: with manifest packages P1, P2 and P3,
        // monitor A needing P2 and monitor B needing P3, P2 comes first in the manifest, so it is
        // selected for A and P3 is deferred until A no longer needs an update.
        var selectedPackage = SelectProductPackage(manifest, monitorCandidates);
        // ReferenceEquals requires the candidates to hold the same PackageEntry instances as
        // manifest.Packages.
        var selectedMonitorCandidates = monitorCandidates
            .Where(candidate => ReferenceEquals(candidate.Package, selectedPackage))
            .ToList();
        var deferredPackageFiles = manifest.Packages
            .Where(package => monitorCandidates.Any(candidate => ReferenceEquals(candidate.Package, package)) && !ReferenceEquals(package, selectedPackage))
            .Select(package => package.Firmware.File)
            .ToList();
        if (deferredPackageFiles.Count > 0)
            Logger.Info($"Multiple packages are needed for {productCode}. " +
                        $"Selecting {selectedPackage.Firmware.File} in this cycle and deferring {string.Join(", ", deferredPackageFiles)}. " +
                        $"currentVersions={BuildCurrentVersionSummary(selectedMonitorCandidates)}");
        else
            Logger.Info($"Selected firmware package for {productCode}: {selectedPackage.Firmware.File}, " +
                        $"monitors={selectedMonitorCandidates.Count}, currentVersions={BuildCurrentVersionSummary(selectedMonitorCandidates)}");

        // The package file is cached during the check, because both the estimated duration and the
        // new version string are read from the cached file.
        var cachedPath = await _cache.EnsureEfw2CachedAsync(productCode, selectedPackage);
        if (cachedPath is null)
        {
            HandleCheckFailure(productCode, runtime);
            return;
        }

        // An estimate failure only leaves the estimate null, while a missing new version string
        // fails the whole check.
        var estimatedUpdateTimePerMonitor = GetEstimatedUpdateTimePerMonitor(selectedMonitorCandidates, cachedPath);
        if (!TryBuildUpdatedVersionString(selectedMonitorCandidates, cachedPath, out var newVersion))
        {
            HandleCheckFailure(productCode, runtime);
            return;
        }

        Logger.Info($"Firmware update available for {productCode}: {selectedPackage.Firmware.File}, " +
                    $"currentVersions={BuildCurrentVersionSummary(selectedMonitorCandidates)}, newVersion={newVersion}");
        lock (_lock)
        {
            _selectedPackages[productCode] = CreateSelectedPackageState(
                selectedPackage,
                newVersion,
                selectedMonitorCandidates,
                estimatedUpdateTimePerMonitor);
        }

        runtime.FailureCount = 0;
        runtime.NextRetryAtUtc = null;
        ScheduleNextCheck(productCode, runtime, checkInterval, now);
    }

    private void SaveLastCheckAtUtc(string productCode, DateTime now)
    {
        lock (_lock)
        {
            var existing = _stateStore.Load(productCode) ?? new ProductCheckState();
            var updated = existing with { LastCheckAtUtc = now };
            _stateStore.Save(productCode, updated);
        }
    }

    /// <summary>
    /// A monitor becomes a candidate only when its device versions can be read, the matcher finds a
    /// package, that package is needed, and a non-empty current version string can be built;
    /// monitors failing any test are left out without an error.
    /// </summary>
    private List<MonitorPackageCandidate> CollectMonitorPackageCandidates(
        ManifestJson manifest,
        IReadOnlyList<IEvsatorMonitor> monitors)
    {
        var monitorCandidates = new List<MonitorPackageCandidate>();
        foreach (var monitor in monitors)
        {
            if (!TryGetDeviceVersionMap(monitor, out var versionMap))
                continue;
            var package = ApplicabilityMatcher.SelectPackage(manifest, versionMap);
            if (package is null || !ApplicabilityMatcher.IsUpdateNeeded(package, versionMap))
                continue;
            if (TryBuildCurrentVersionString(monitor, out var currentVersion))
                monitorCandidates.Add(new MonitorPackageCandidate(monitor, versionMap, package, currentVersion));
        }

        return monitorCandidates;
    }

    /// <summary>
    /// versionMap is always non-null on return, empty on failure. A repeated DeviceId makes
    /// ToDictionary throw, which is logged and returned as false like any updater error.
    /// </summary>
    private bool TryGetDeviceVersionMap(IEvsatorMonitor monitor, out Dictionary<uint, uint> versionMap)
    {
        versionMap = new Dictionary<uint, uint>();
        var monitorHandle = monitor.GetMonitorHandle();
        if (monitorHandle == IntPtr.Zero)
        {
            Logger.Warn($"Could not get monitor handle for {monitor.Product}:{monitor.Serial}.");
            return false;
        }

        try
        {
            var monitorHandleInfo = new MonitorHandle(monitor.Serial, monitor.Product, monitorHandle);
            var deviceIds = _updater.GetDeviceIds(monitorHandleInfo, DeviceIdKind.All);
            var ourVersions = _updater.GetDeviceVersions(monitorHandleInfo, deviceIds);
            versionMap = ourVersions.ToDictionary(dv => dv.DeviceId, dv => dv.Version);
            return true;
        }
        catch (Exception ex)
        {
            Logger.Warn($"Failed to get device versions for {monitor.Product}:{monitor.Serial}: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Returns the first manifest package, in manifest order, that any candidate needs. It throws
    /// when none matches; in CheckProduct that exception reaches Evaluate and is counted as a check
    /// failure.
    /// </summary>
    private static PackageEntry SelectProductPackage(
        ManifestJson manifest,
        IReadOnlyList<MonitorPackageCandidate> monitorCandidates)
    {
        var monitorCandidatePackages = monitorCandidates
            .Select(candidate => candidate.Package)
            .ToHashSet();
        foreach (var package in manifest.Packages)
        {
            if (monitorCandidatePackages.Contains(package))
                return package;
        }

        throw new InvalidOperationException("No selected package was found in the manifest.");
    }

    /// <summary>
    /// Two entries are the same package when both the file name and the SHA-256 text match,
    /// ignoring case.
    /// </summary>
    private static bool IsSamePackage(PackageEntry left, PackageEntry right)
    {
        return string.Equals(left.Firmware.File, right.Firmware.File, StringComparison.OrdinalIgnoreCase)
               && string.Equals(left.Firmware.Sha256, right.Firmware.Sha256, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Asks the updater once, using the first selected monitor as the example for all; any failure
    /// yields null, which the selection stores as "no estimate".
    /// </summary>
    private TimeSpan? GetEstimatedUpdateTimePerMonitor(
        IReadOnlyList<MonitorPackageCandidate> selectedMonitorCandidates,
        string cachedPath)
    {
        if (selectedMonitorCandidates.Count == 0)
            return null;

        var monitor = selectedMonitorCandidates[0].Monitor;
        var monitorHandle = monitor.GetMonitorHandle();
        if (monitorHandle == IntPtr.Zero)
            return null;

        try
        {
            return _updater.GetEstimatedUpdateTimePerMonitor(
                new MonitorHandle(monitor.Serial, monitor.Product, monitorHandle),
                cachedPath,
                TransferOptions.None);
        }
        catch (Exception ex)
        {
            Logger.Warn($"Failed to get estimated update time for {monitor.Product}:{monitor.Serial}: {ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// The display version strings are joined with "-", for example "1.2" and "3.4" give "1.2-3.4".
    /// An empty list gives an empty string, which counts as failure.
    /// </summary>
    private bool TryBuildCurrentVersionString(IEvsatorMonitor monitor, out string currentVersion)
    {
        currentVersion = string.Empty;
        var monitorHandle = monitor.GetMonitorHandle();
        if (monitorHandle == IntPtr.Zero)
        {
            Logger.Warn($"Could not get monitor handle for display version {monitor.Product}:{monitor.Serial}.");
            return false;
        }

        try
        {
            currentVersion = BuildVersionString(_updater.GetDisplayVersionStrings(new MonitorHandle(monitor.Serial, monitor.Product, monitorHandle)));
            return !string.IsNullOrEmpty(currentVersion);
        }
        catch (Exception ex)
        {
            Logger.Warn($"Failed to build current display version for {monitor.Product}:{monitor.Serial}: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Builds the version shown as the update target from the first selected monitor and the cached
    /// package file; like the current version, an empty result counts as failure.
    /// </summary>
    private bool TryBuildUpdatedVersionString(
        IReadOnlyList<MonitorPackageCandidate> selectedMonitorCandidates,
        string cachedPath,
        out string newVersion)
    {
        newVersion = string.Empty;
        if (selectedMonitorCandidates.Count == 0)
            return false;

        var monitor = selectedMonitorCandidates[0].Monitor;
        var monitorHandle = monitor.GetMonitorHandle();
        if (monitorHandle == IntPtr.Zero)
        {
            Logger.Warn($"Could not get monitor handle for updated display version {monitor.Product}:{monitor.Serial}.");
            return false;
        }

        try
        {
            newVersion = BuildVersionString(_updater.GetDisplayVersionStringsAfterUpdate(
                new MonitorHandle(monitor.Serial, monitor.Product, monitorHandle),
                cachedPath));
            return !string.IsNullOrEmpty(newVersion);
        }
        catch (Exception ex)
        {
            Logger.Warn($"Failed to build updated display version for {monitor.Product}:{monitor.Serial}: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Target monitors are numbered from 1 in candidate order, matching the numbering of
    /// MonitorResult.
    /// </summary>
    private static SelectedPackageState CreateSelectedPackageState(
        PackageEntry selectedPackage,
        string newVersion,
        IReadOnlyList<MonitorPackageCandidate> selectedMonitorCandidates,
        TimeSpan? estimatedUpdateTimePerMonitor)
    {
        return new SelectedPackageState(
            selectedPackage,
            newVersion,
            selectedMonitorCandidates
                .Select((candidate, index) => new MonitorUpdateTarget(
                    index + 1,
                    BuildMonitorIdentifier(candidate.Monitor),
                    candidate.CurrentVersion))
                .ToList(),
            estimatedUpdateTimePerMonitor);
    }

    private void ScheduleNextCheck(string productCode, ProductRuntimeState runtime, CheckInterval checkInterval, DateTime now)
    {
        // Check 回数にかかわらず、成功した場合は次回スケジュールを現在時刻から再計算する。
        runtime.FailureCount = 0;
        runtime.NextRetryAtUtc = null;
        runtime.NextDueAtUtc = CalculateNextDueAtUtc(now, checkInterval, runtime.JitterSeconds);

        // Unlike InitializeRuntimeStates, the manifest expiry is set here without testing for a
        // positive interval.
        runtime.ManifestExpiresAtUtc = now.Add(checkInterval.ToTimeSpan());

        Logger.Info($"Scheduled next firmware update check for {productCode}. " +
                    $"NextDueAtUtc={runtime.NextDueAtUtc:u}, CheckInterval={checkInterval}, JitterSeconds={runtime.JitterSeconds}");
    }

    private static DateTime CalculateNextDueAtUtc(DateTime baseUtc, CheckInterval checkInterval, int jitterSeconds)
    {
        return baseUtc.Add(checkInterval.ToTimeSpan()).AddSeconds(jitterSeconds);
    }

    /// <summary>
    /// FailureCount grows by one per failed check and stops at 10, so from the tenth failure on the
    /// backoff input no longer grows. Only NextRetryAtUtc is moved; a successful check resets both
    /// through ScheduleNextCheck.
    /// </summary>
    private void HandleCheckFailure(string productCode, ProductRuntimeState runtime)
    {
        runtime.FailureCount = Math.Min(runtime.FailureCount + 1, 10);
        var backoffSeconds = RetryBackoffCalculator.CalculateSeconds(runtime.FailureCount, _nextInt);
        runtime.NextRetryAtUtc = _clock.UtcNow.AddSeconds(backoffSeconds);

        Logger.Info($"Check failed for {productCode}. FailureCount={runtime.FailureCount}, " +
                    $"NextRetry={runtime.NextRetryAtUtc:u}");
    }

    /// <summary>
    /// A non-empty product list replaces any state, including Completed or Failed; an empty list
    /// resets to Idle only from Idle or UpdateAvailable, so an update result stays visible until
    /// dismissed.
    /// </summary>
    private void UpdateOverallState()
    {
        lock (_lock)
        {
            var productStates = GetProductStatesInternal();
            if (productStates.Count > 0)
                SetState(new UpdateAvailable(productStates));
            else if (_currentState is not (Updating or Completed or Failed))
                SetState(new Idle());
        }
    }

    /// <summary>
    /// Callers must hold _lock. Selections of products with no connected monitor are left out but
    /// not deleted, so they come back when the monitor does. Snooze is computed from the store and
    /// the clock on every call, and results are sorted by ordinal product code for a stable order.
    /// </summary>
    private List<ProductUpdateInfo> GetProductStatesInternal()
    {
        var result = new List<ProductUpdateInfo>();
        var now = _clock.UtcNow;

        foreach (var kvp in _selectedPackages)
        {
            var productCode = kvp.Key;
            var selection = kvp.Value;

            if (GetMonitorsForProduct(productCode).Count == 0)
                continue;

            var state = _stateStore.Load(productCode);
            var isSnoozed = state is { SnoozeUntilUtc: not null } &&
                            now < state.SnoozeUntilUtc.Value;

            result.Add(new ProductUpdateInfo(
                productCode,
                selection.NewVersion,
                isSnoozed,
                selection.TargetMonitors,
                selection.EstimatedUpdateTimePerMonitor));
        }

        return result.OrderBy(p => p.ProductCode, StringComparer.Ordinal).ToList();
    }

    /// <summary>
    /// Takes no lock of its own; callers inside a lock block raise StateChanged while still holding
    /// _lock. An equal new state is ignored, so neither a log line nor an event follows.
    /// </summary>
    private void SetState(FirmwareUpdateState newState)
    {
        var previousState = _currentState;
        if (previousState == newState) return;
        _currentState = newState;
        LogStateTransition(previousState, newState);
        StateChanged?.Invoke(this, newState);
    }

    private void LogStateTransition(FirmwareUpdateState previousState, FirmwareUpdateState newState)
    {
        // Example for one product's transfer: 0 percent is logged, 25 and 50 percent are skipped,
        // and a move to WaitingForReboot is logged again.
        if (ShouldSkipStateTransitionLog(previousState, newState)) return;

        if (previousState is Updating && newState is Updating updating)
        {
            Logger.Info($"Firmware update progress changed for {updating.ProductCode}: " +
                        $"monitor={updating.Progress.Current.MonitorIndex + 1}/{updating.Progress.TotalMonitors}, " +
                        $"phase={updating.Progress.Current.Phase}");
            return;
        }

        Logger.Info($"Firmware update state changed: {DescribeState(previousState)} -> {DescribeState(newState)}");

        static bool ShouldSkipStateTransitionLog(FirmwareUpdateState previous, FirmwareUpdateState current)
        {
            if (previous is Updating previousUpdating && current is Updating currentUpdating)
            {
                // During Transferring, only the 0% step of a monitor is logged, so per-chunk progress
                // does not flood the log.
                if (previousUpdating.ProductCode == currentUpdating.ProductCode &&
                    currentUpdating.Progress.Current.Phase == UpdatePhase.Transferring)
                    return currentUpdating.Progress.Current.TransferPercent != 0;
                return false;
            }
            return false;
        }

        static string DescribeState(FirmwareUpdateState state) => state switch
        {
            Idle => "Idle",
            UpdateAvailable available => $"{nameof(UpdateAvailable)}(count={available.Candidates.Count})",
            Updating updatingState => $"{nameof(Updating)}(productCode={updatingState.ProductCode}, " +
                                      $"monitor={updatingState.Progress.Current.MonitorIndex + 1}/{updatingState.Progress.TotalMonitors}, " +
                                      $"phase={updatingState.Progress.Current.Phase})",
            Completed completed => $"{nameof(Completed)}(productCode={completed.ProductCode}, overall={completed.Result.Overall})",
            Failed failed => $"{nameof(Failed)}(productCode={failed.ProductCode}, reason={failed.FailureReason}, detail={failed.Detail})",
            _ => state.GetType().Name,
        };
    }

    /// <summary>
    /// Product codes are gathered case-insensitively, and monitors with an empty product code are
    /// ignored.
    /// </summary>
    private HashSet<string> GetConnectedProductCodes()
    {
        var productCodes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var monitor in _monitorService.SupportedControllableMonitors.Where(m => !string.IsNullOrEmpty(m.Product)))
            productCodes.Add(monitor.Product);

        return productCodes;
    }

    private List<IEvsatorMonitor> GetMonitorsForProduct(string productCode)
    {
        return _monitorService.SupportedControllableMonitors
            .Where(m => string.Equals(m.Product, productCode, StringComparison.OrdinalIgnoreCase))
            .ToList();
    }

    /// <summary>
    /// Polls every 10 seconds for up to 600 seconds of scheduler time, about 60 attempts, and
    /// returns null on timeout. Reading Power serves as a responsiveness probe: the matched
    /// EmcException keeps the loop waiting, while any other exception leaves the method.
    /// </summary>
    private async Task<MonitorHandle?> PollForMonitorReconnect(
        string serial, string product, CancellationToken ct)
    {
        var pollInterval = TimeSpan.FromSeconds(10);
        var timeout = TimeSpan.FromSeconds(600);
        var startedAtUtc = _scheduler.Now;
        while (_scheduler.Now - startedAtUtc < timeout)
        {
            ct.ThrowIfCancellationRequested();
            // The delay runs on _scheduler and is cancelled by ct, so a virtual scheduler can
            // drive the whole wait in tests.
            await Observable.Timer(pollInterval, _scheduler).ToTask(ct);

            var monitor = GetMonitorsForProduct(product)
                .FirstOrDefault(m => string.Equals(m.Serial, serial, StringComparison.OrdinalIgnoreCase));
            if (monitor is not null)
            {
                try { _ = monitor.Power; }
                catch (EmcException ex) when (ex.Detail == NativeMethods.EmError.EM_FAILED)
                {
                    Logger.Warn($"Monitor {product}:{serial} is not responsive yet, continuing to wait.");
                    continue;
                }

                // A monitor that answers but yields no handle is polled again on the next pass
                // rather than returned.
                var handle = monitor.GetMonitorHandle();
                if (handle != IntPtr.Zero)
                    return new MonitorHandle(serial, product, handle);
            }
        }
        return null;
    }

    private static string BuildVersionString(IReadOnlyList<string> versionStrings)
    {
        return string.Join("-", versionStrings);
    }

    /// <summary>
    /// Two overloads, one per source: selection targets log DisplayName, fresh candidates log
    /// IdentifiableName.
    /// </summary>
    private static string BuildCurrentVersionSummary(IReadOnlyList<MonitorUpdateTarget> targetMonitors)
    {
        return string.Join(", ", targetMonitors.Select(target => $"{target.Monitor.DisplayName}={target.CurrentVersion}"));
    }

    private static string BuildCurrentVersionSummary(IReadOnlyList<MonitorPackageCandidate> monitorCandidates)
    {
        return string.Join(", ", monitorCandidates.Select(candidate => $"{candidate.Monitor.IdentifiableName}={candidate.CurrentVersion}"));
    }

    private static MonitorKey BuildMonitorIdentifier(IEvsatorMonitor monitor)
    {
        return new MonitorKey(monitor.Serial, monitor.Product);
    }

    /// <summary>
    /// One monitor paired with the package it needs, its raw device version map and the display
    /// version it reports now.
    /// </summary>
    private sealed record MonitorPackageCandidate(
        IEvsatorMonitor Monitor,
        IReadOnlyDictionary<uint, uint> VersionMap,
        PackageEntry Package,
        string CurrentVersion);

    /// <summary>
    /// What StartUpdate later needs: the chosen package, the predicted display version, the
    /// numbered target monitors and the optional estimated time per monitor.
    /// </summary>
    private sealed record SelectedPackageState(
        PackageEntry Package,
        string NewVersion,
        ValueList<MonitorUpdateTarget> TargetMonitors,
        TimeSpan? EstimatedUpdateTimePerMonitor);

    /// <summary>
    /// Record equality over these three values is what OnSettingsChanged uses to ignore
    /// notifications that change nothing.
    /// </summary>
    private sealed record FirmwareUpdateSettingsSnapshot(
        bool Enabled,
        string RootUri,
        CheckInterval CheckInterval)
    {
        public static FirmwareUpdateSettingsSnapshot Create(
            CentrallyManagedFirmwareUpdateSettings settings) =>
            new(settings.Enabled, settings.RootUri, settings.CheckInterval);
    }

    /// <summary>
    /// Settings are captured once per evaluation, so every product in one plan is checked with the
    /// same RootUri, interval and trigger.
    /// </summary>
    private sealed record EvaluationPlan(
        string RootUri,
        CheckInterval CheckInterval,
        IReadOnlyList<string> ProductCodes,
        EvaluationTrigger Trigger);

    private static readonly ILog Logger = log4net.LogManager.GetLogger(typeof(FirmwareUpdateController));

    private enum EvaluationTrigger
    {
        Manual,
        Timer,
        MonitorChange
    }

    /// <summary>
    /// Quiet period required after the last monitor change before a MonitorChange evaluation runs.
    /// </summary>
    private static readonly TimeSpan MonitorChangeDelay = TimeSpan.FromSeconds(30);
}
