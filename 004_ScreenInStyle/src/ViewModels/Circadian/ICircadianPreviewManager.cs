using System.Collections.Generic;

namespace ScreenInStyle.ViewModels.Circadian
{
    /// <summary>
    /// Edits the temporary circadian config and previews it on the monitors.
    /// </summary>
    public interface ICircadianPreviewManager
    {
        bool CircadianEnabled { get; set; }
        string MaxTime { get; set; }
        uint MaxColorTemperature { get; set; }
        string MinTime { get; set; }
        uint MinColorTemperature { get; set; }
        uint PreviewTimeId { get; set; }
        List<uint> ColorTemperatures { get; }
        void EndPreview();
        void UpdatePreview();
    }
}
