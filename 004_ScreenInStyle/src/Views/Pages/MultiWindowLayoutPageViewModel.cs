using ScreenInStyle.Models;
using ScreenInStyle.Models.PbyPPinP;
using ScreenInStyle.Views.Common;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace ScreenInStyle.Views.Pages
{
    /// <summary>
    /// View model of the multi-window layout page: the layout being set up, one port entry per
    /// window and the picture-in-picture size choices.
    /// </summary>
    public class MultiWindowLayoutPageViewModel : BindableBase
    {
        /// <summary>
        /// One entry of the picture-in-picture size combo box; value is stored in the hotkey
        /// action (2 large, 1 small).
        /// </summary>
        public class PinPWindowSize
        {
            public string label { get; set; }
            public uint value { get; set; }
        }

        public ObservableCollection<HotkeyAction.Port> ports { get; } = new ObservableCollection<HotkeyAction.Port>();

        private PbyPPinPLayout _layoutPattern;
        public PbyPPinPLayout layoutPattern
        {
            get { return _layoutPattern; }
            set { SetProperty(ref _layoutPattern, value); }
        }

        private List<PinPWindowSize> _pinpWindowSizeList = new List<PinPWindowSize>();
        public List<PinPWindowSize> pinpWindowSizeList
        {
            get { return _pinpWindowSizeList; }
            set { SetProperty(ref _pinpWindowSizeList, value); }
        }

        private Visibility _displayPinPWindowSizeList = Visibility.Hidden;
        public Visibility displayPinPWindowSizeList
        {
            get { return _displayPinPWindowSizeList; }
            set { SetProperty(ref _displayPinPWindowSizeList, value); }
        }

        private bool _isSplitDisplaySettingsUsbWindowSupported;
        public bool isSplitDisplaySettingsUsbWindowSupported
        {
            get { return _isSplitDisplaySettingsUsbWindowSupported; }
            set { SetProperty(ref _isSplitDisplaySettingsUsbWindowSupported, value); }
        }
    }
}
