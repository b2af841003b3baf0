/*
 * Converts monitor capability data between MonitorCapability objects and a JSON array of
 * MonitorCapabilityJson records. SaveCapabilityData maps each capability to a record, turning the
 * measure type into a string and the screen dictionary into a list of its keys, then writes the
 * file. LoadFromFile reads a file bundled in the app package through LoadMonitorCapabilityJson,
 * deserializes the array and maps each record back, recognizing the measure-type strings the save
 * path writes.
 */
using System.Text;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using ScreenInStyle.MonitorManagement;

namespace ScreenInStyle.AppSettings.Capability;

/// <summary>
/// モニタ機能情報を保存するファイルの読み込みを行います。
/// </summary>
internal class MonitorCapabilityLoader
{
    /// <summary>
    /// <see cref="MonitorCapability"/> をモニタ機能情報ファイルに保存します。
    /// </summary>
    /// <remarks>
    /// モニタ機能情報ファイルは <see cref="MonitorCapabilityJson"/> の配列が入っています。
    /// ここに渡した <see cref="MonitorCapability"/> の <see cref="MonitorCapabilityJson"/>をこのメソッドは作成し配列に入れ、
    /// ファイルを上書きして保存します。
    /// </remarks>
    /// <param name="path">保存するファイルのパス</param>
    /// <param name="capabilities">保存するデータ</param>
    public static void SaveCapabilityData(string path, IEnumerable<MonitorCapability> capabilities)
    {
        // Linear and GammaCurve become "linear" and "gamma_curve"; every other value, including
        // Unknown, is written as "unknown", which LoadFromFile reads back as Unknown.
        var json_string = JsonConvert.SerializeObject(capabilities.Select(x => new MonitorCapabilityJson
        {
            Product = x.Product,
            MaxLuminanceDuty = x.MaxLuminanceDuty,
            MeasureType = x.MeasureType switch
            {
                MeasureType.Linear => "linear",
                MeasureType.GammaCurve => "gamma_curve",
                _ => "unknown"
            },
            FGammaX = x.BrightnessCurve,
            InputPort = x.InputPorts,
            InputPortScreen = x.InputPortScreens.Select(e => (int)e.Key).ToList()
        }));

        // Replaces any existing content of the file at path with the new array.
        File.WriteAllText(path, json_string);
    }

    /// <summary>
    /// 保存されているモニタ機能情報を読み込みます。
    /// </summary>
    /// <param name="resource_name">resources内にあるファイルのパス</param>
    /// <returns>読み込んだモニタ機能情報。ファイルが読み込めない場合は空</returns>
    public static IEnumerable<MonitorCapability> LoadFromFile(string resource_name)
    {
        string json_source;
        try
        {
            // Blocks on the async read, so its failures arrive wrapped in an AggregateException,
            // which is why the filter below checks InnerException. ConfigureAwait(false) in the
            // helper keeps its continuations off the caller's context, so this wait does not
            // depend on that context.
            json_source = LoadMonitorCapabilityJson(resource_name).Result;
        }
        catch (AggregateException ex) when (ex.InnerException is IOException)
        {
            // An I/O failure yields no capabilities instead of an exception; other failures
            // propagate to the caller.
            return Enumerable.Empty<MonitorCapability>();
        }

        var json = JsonConvert.DeserializeObject<List<MonitorCapabilityJson>>(json_source);
        // Json.NET returns null when the document is the JSON literal null, so that case is
        // reported as an invalid file.
        if (json == null)
        {
            throw new Exception("Invalid monitor capability file.");
        }

        // ToList runs the mapping at once, so conversion errors are raised inside this call rather
        // than when the caller enumerates.
        return json.Select(capability =>
        {
            // Builds a dictionary keyed by list position, with each stored number plus one as a
            // string: [0, 2] becomes {0: "1", 1: "3"}.
            var ports = Enumerable.Range(0, capability.InputPortScreen.Count)
                .Select(index => ((uint)index, $"{capability.InputPortScreen[index] + 1}"))
                .ToDictionary(x => x.Item1, x => x.Item2);
        
            var measure_type = capability.MeasureType switch
            {
                "linear" => MeasureType.Linear,
                "gamma_curve" => MeasureType.GammaCurve,
                _ => MeasureType.Unknown
            };

            return new MonitorCapability(
                    capability.Product,
                    capability.MaxLuminanceDuty,
                    measure_type,
                    capability.FGammaX,
                    capability.InputPort,
                    ports);
        }).ToList();
    }

    /// <summary>
    /// 予め書き込んだモニタ機能情報ファイルを読み込みます。
    /// </summary>
    /// <param name="resource_name">resources内にあるファイルのパス</param>
    /// <returns><see cref="MonitorCapabilityJson" />の配列を表すJSON文字列</returns>
    public static async Task<string> LoadMonitorCapabilityJson(string resource_name)
    {
        // Opens a read-only file bundled with the app package; the stream and reader are disposed
        // when the method returns.
        using var stream = await FileSystem.OpenAppPackageFileAsync(resource_name).ConfigureAwait(false);
        using var reader = new StreamReader(stream, Encoding.UTF8);
        return await reader.ReadToEndAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// モニタ機能ファイル保存・読み込みに使われるJSON用モニタ機能クラス。
    /// </summary>
    internal class MonitorCapabilityJson
    {
        /// <summary>
        /// 機種名
        /// </summary>
        [JsonProperty(PropertyName = "product")]
        public string? Product { get; set; }
        /// <summary>
        /// 駆動系に対する本実装の最大輝度(cd/m2)の比率
        /// </summary>
        [JsonProperty(PropertyName = "max_luminance_duty")]
        public Dictionary<string, double>? MaxLuminanceDuty { get; set; }
        /// <summary>
        /// 測定タイプ
        /// </summary>
        /// <seealso cref="MeasureType"/>
        [JsonProperty(PropertyName = "measure_type")]
        public string? MeasureType { get; set; }
        /// <summary>
        /// 最大輝度(cd/m2)に対するF(x)比率
        /// </summary>
        [JsonProperty(PropertyName = "f_gamma_x")]
        public Dictionary<string, Dictionary<uint, double>>? FGammaX { get; set; }
        /// <summary>
        /// 入力ポート
        /// </summary>
        [JsonProperty(PropertyName = "input_port")]
        public Dictionary<uint, string>? InputPort { get; set; }
        /// <summary>
        /// 入力ポートに対応する画面番号
        /// </summary>
        [JsonProperty(PropertyName = "input_port_screen")]
        public List<int>? InputPortScreen { get; set; }
    }
}
