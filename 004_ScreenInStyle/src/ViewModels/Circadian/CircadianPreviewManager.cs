/*
 * Exposes the circadian settings to a view as properties that read and write the settings
 * controller's circadianConfigTemp object. When the window is in circadian mode and the feature is
 * enabled, a write also asks the circadian controller to refresh its preview. The time and
 * temperature setters drop the new value entirely unless both conditions hold, while the enabled
 * flag and the preview time id are always stored. EndPreview hands off to the controller's onOK.
 */
using System.Collections.Generic;
using ScreenInStyle.Controllers;

namespace ScreenInStyle.ViewModels.Circadian
{
    internal class CircadianPreviewManager : ICircadianPreviewManager
    {
        private readonly SettingController setting_controller_;
        private readonly Controllers.CircadianController circadian_controller_;
        private readonly WindowController window_controller_;

        public CircadianPreviewManager(
            SettingController settingController,
            Controllers.CircadianController circadianController,
            WindowController windowController
        )
        {
            setting_controller_ = settingController;
            circadian_controller_ = circadianController;
            window_controller_ = windowController;
        }

        /// <summary>
        /// The time and temperature setters use this as one of their two guards, so turning it off
        /// makes their later writes no-ops.
        /// </summary>
        public bool CircadianEnabled
        {
            get
            {
                return setting_controller_.circadianConfigTemp.circadianEnabled;
            }
            set
            {
                setting_controller_.circadianConfigTemp.circadianEnabled = value;
                // Only enabling refreshes the preview; disabling stores false without any call to
                // the circadian controller.
                if (value && window_controller_.isCircadian())
                {
                    UpdatePreview();
                }
            }
        }

        public string MaxTime
        {
            get
            {
                return setting_controller_.circadianConfigTemp.maxTime;
            }
            set
            {
                // Unlike CircadianEnabled, the value is not stored at all when this guard fails,
                // so the getter keeps returning the old time.
                if (window_controller_.isCircadian() && CircadianEnabled)
                {
                    setting_controller_.circadianConfigTemp.maxTime = value;
                    UpdatePreview();
                }
            }
        }

        public uint MaxColorTemperature
        {
            get
            {
                return setting_controller_.circadianConfigTemp.maxColorTemperature;
            }
            set
            {
                // The same guard applies to all four time and temperature setters, so a rejected
                // write leaves circadianConfigTemp unchanged.
                if (window_controller_.isCircadian() && CircadianEnabled)
                {
                    setting_controller_.circadianConfigTemp.maxColorTemperature = value;
                    UpdatePreview();
                }
            }
        }

        public string MinTime
        {
            get
            {
                return setting_controller_.circadianConfigTemp.minTime;
            }
            set
            {
                if (window_controller_.isCircadian() && CircadianEnabled)
                {
                    setting_controller_.circadianConfigTemp.minTime = value;
                    UpdatePreview();
                }
            }
        }

        public uint MinColorTemperature
        {
            get
            {
                return setting_controller_.circadianConfigTemp.minColorTemperature;
            }
            set
            {
                if (window_controller_.isCircadian() && CircadianEnabled)
                {
                    setting_controller_.circadianConfigTemp.minColorTemperature = value;
                    UpdatePreview();
                }
            }
        }

        public uint PreviewTimeId
        {
            get
            {
                return setting_controller_.circadianConfigTemp.previewTimeId;
            }
            set
            {
                setting_controller_.circadianConfigTemp.previewTimeId = value;
                // The new id is stored even when no report is made, and unlike the other setters
                // this requests only a preview report, through addPreviewReport rather than
                // addUpdateGainsAndPreviewReport.
                if (window_controller_.isCircadian() && CircadianEnabled)
                {
                    circadian_controller_.addPreviewReport();
                }
            }
        }

        public List<uint> ColorTemperatures
        {
            get
            {
                return setting_controller_.circadianConfigTemp.colorTemperatures;
            }
        }

        public void EndPreview()
        {
            // Delegates to the controller's onOK; nothing is stored or reset here.
            circadian_controller_.onOK();
        }

        public void UpdatePreview()
        {
            // Every setter refresh, and the one from enabling, goes through here, so each of them
            // requests both a gain update and a preview report.
            circadian_controller_.addUpdateGainsAndPreviewReport();
        }
    }
}
