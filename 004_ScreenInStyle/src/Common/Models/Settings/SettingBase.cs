namespace ScreenInStyle.Common.Models.Settings
{
    /// <summary>
    /// A settings object of type T kept in a store that Load reads and Store writes.
    /// </summary>
    public abstract class SettingBase<T> where T : new()
    {
        public T Settings { get; set; } = new T();

        public abstract bool Load();

        public abstract bool Store();
    }
}
