/*
 * Serves monitor capabilities from two product-keyed sets, one built into the package and one
 * collected earlier, each loaded from its file on first access. When neither set matches a
 * product, it asks the data collector for a new entry. It then adds that entry to the collected
 * set in memory and writes the whole set back to its file.
 */
using Newtonsoft.Json;
using NLog;
using ScreenInStyle.Common;
using ScreenInStyle.AppSettings.Capability;

namespace ScreenInStyle.MonitorManagement
{
	internal class MonitorCapabilityService : IMonitorCapabilityService
	{
		private static Logger logger_ = LogManager.GetCurrentClassLogger();
		private CapabilityDataPath path_;
		private IMonitorDataCollector monitor_data_collector_;
		private AtomicLazy<Dictionary<string, MonitorCapability>> builtin_capabilities_;
		private AtomicLazy<Dictionary<string, MonitorCapability>> loaded_capabilities_;

		/// <summary>
		/// モニタ機能情報
		/// </summary>
		public IEnumerable<MonitorCapability> MonitorCapabilities 
			=> builtin_capabilities_.Value.Values.Concat(loaded_capabilities_.Value.Values);

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="path">機能情報のパス</param>
		public MonitorCapabilityService(CapabilityDataPath path, IMonitorDataCollector monitor_data_collector)
		{
			path_ = path;
			monitor_data_collector_ = monitor_data_collector;
			// ToDictionary throws if one file holds two entries with the same Product.
			builtin_capabilities_ = new(() => MonitorCapabilityLoader.LoadFromFile(path_.BuiltinMonitorCapabilityResourceName).ToDictionary(x => x.Product, x => x));
			loaded_capabilities_ = new(() => MonitorCapabilityLoader.LoadFromFile(path_.CollectedMonitorCapabilityDataPath).ToDictionary(x => x.Product, x => x));
		}

		/// <summary>
		/// モニタ機能情報を取得する
		/// </summary>
		/// <param name="product">product名</param>
		public MonitorCapability? GetMonitorCapability(string product)
		{
			// Split always returns at least one element, so group is the text before the first
			// '-': "AB12-X" gives "AB12", and a name without '-' is used whole.
			var group = product
				.Split('-')
				.FirstOrDefault()
				?? product;

			// Built-in data wins over collected data, and a group match wins over an exact product
			// match, so a collected entry under the full name is found only when no group entry
			// exists.
			return
				builtin_capabilities_.Value.GetValueOrDefault(group) ??
				loaded_capabilities_.Value.GetValueOrDefault(group) ??
				loaded_capabilities_.Value.GetValueOrDefault(product);
		}

		/// <summary>
		/// モニタ機能情報を取得する
		/// </summary>
		/// <param name="product">product名</param>
		/// <param name="serial">serial番号</param>
		public MonitorCapability? GetMonitorCapability(string product, string serial)
		{
			var capability = GetMonitorCapability(product);
			if (capability is not null)
			{
				return capability;
			}

			var collected_capability = monitor_data_collector_.CollectCapabilityData(product, serial);
			if (collected_capability is null)
			{
				return null;
			}

			// The entry is added before saving, so it stays available this session even if the
			// save fails; only IOException is caught, and other errors propagate.
			loaded_capabilities_.Value.Add(product, collected_capability);
			try
			{
				MonitorCapabilityLoader.SaveCapabilityData(path_.CollectedMonitorCapabilityDataPath, loaded_capabilities_.Value.Values);
			}
			catch (IOException ex)
			{
				logger_.Error(ex, "Failed to save collected capability data.");
			}

			return collected_capability;
		}
	}
}
