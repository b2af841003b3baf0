using ScreenInStyle.Models.PbyPPinP;
using ScreenInStyle.Views.Common;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace ScreenInStyle.ViewModels
{
    /// <summary>
    /// A PbyP/PinP layout preset as listed on the layout selection page.
    /// </summary>
    public class LayoutItem
    {
        public PbyPPinPLayout Layout { get; }

        public LayoutItem(PbyPPinPLayout layout)
        {
            Layout = layout;
        }

        /// <summary>
        /// Name in the UI language, else English, else the layout id.
        /// </summary>
        public string Name => Layout.Names?.GetValueOrDefault(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
            ?? Layout.Names?.GetValueOrDefault("en") ?? Layout.Id;

        public override string ToString() => Name;
    }

    /// <summary>
    /// View model of the multi-window layout selection page.
    /// </summary>
    public class PbyPPinPLayoutSelectPagePageViewModel : BindableBase
    {
        public ObservableCollection<LayoutItem> Layouts { get; } = new ObservableCollection<LayoutItem>();

        private LayoutItem _SelectedLayout;
        public LayoutItem SelectedLayout
        {
            get { return _SelectedLayout; }
            set { SetProperty(ref _SelectedLayout, value); }
        }

        /// <summary>
        /// Lists the layouts the monitor supports and selects the one chosen before (matched by
        /// id), else the first.
        /// </summary>
        public void Enter(IEnumerable<PbyPPinPLayout> layouts, LayoutItem selected)
        {
            Layouts.Clear();
            foreach (var layout in layouts)
            {
                Layouts.Add(new LayoutItem(layout));
            }
            SelectedLayout = Layouts.FirstOrDefault(x => x.Layout.Id == selected?.Layout.Id) ?? Layouts.FirstOrDefault();
        }

        public void Exit()
        {
            Layouts.Clear();
        }
    }
}
