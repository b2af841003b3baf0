/*
 * Holds the serial number and model string that together identify a monitor, plus two display
 * strings derived from them once in the constructor. Json.NET builds instances through that
 * constructor and skips the derived properties, so they are recomputed on every load and never
 * stored. The match helpers compare with ordinary string equality, treating a null argument as no
 * match.
 */
using Newtonsoft.Json;
using ZenlaLio.MInfo2;


namespace ScreenInStyle.MonitorManagement
{
    /// <summary> モニタを一意に識別可能な情報を保持するインスタンス </summary>
    internal class MonitorIdentifier : IMonitor
    {
        /// <summary> モニタのシリアルナンバー </summary>
        public string Serial { get; }

        /// <summary> モニタの型式 </summary>
        public string Product { get; }

        /// <summary> 表記用の製品名（型式の '-' より前の部分） </summary>
        [JsonIgnore]
        public string DisplayProduct { get; }

        /// <summary> 型式とシリアルナンバーを組み合わせた識別用の名称。 </summary>
        [JsonIgnore]
        public string IdentifiableName { get; }

        /// <summary> Jsonデシリアライズの都合上用意している引数付コンストラクタ </summary>
        [JsonConstructor]
        public MonitorIdentifier(string serial, string product)
        {
            Serial = serial;
            Product = product;
            // Split always returns at least one element, so this takes the text before the first
            // '-': "AB-123-X" gives "AB", and a product with no '-' is kept whole. A null product
            // throws here.
            DisplayProduct = product.Split('-').FirstOrDefault() ?? product;
            IdentifiableName = Product + " (" + Serial + ")";
        }

        /// <summary> シリアルナンバーと型式の一致判定 </summary>
        public bool IsSameMonitor(IMonitor monitor)
        {
            // A monitor matches only when both the serial and the product are equal. A null
            // argument gives false.
            return monitor != null && Serial == monitor.Serial && Product == monitor.Product;
        }

        /// <summary> 製品名の一致判定 </summary>
        public bool IsSameProduct(IMonitor monitor)
        {
            // The serial is ignored here, so two different units of the same model match.
            return monitor != null && Product == monitor.Product;
        }
    }
}
