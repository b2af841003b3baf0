using ScreenInStyle.UI.Common;
using ScreenInStyle.UI.Contents.KeyHandlers;
using ScreenInStyle.UI.Resources;

using System.Diagnostics;

namespace ScreenInStyle.UI.Contents;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class AutoColorModePage : SisContentPage {
    #region Constructor

    public AutoColorModePage() {
        this.InitializeComponent();

        var viewModel = ServiceUtil.GetService<AutoColorModeVM>();
        this.BindingContext = viewModel;

        var gsm = GlobalStateManager.GetInstance();
        var langId = gsm.CurrentUser.UserLanguage.CodeNumber;
        var mediator = MruLanguageFileMediator.GetInstance();
        if (mediator.LanguageContext.LanguageId != langId) {
            mediator.CurrentLanguageId = langId;
        }

        this.BindingContext = viewModel;

        viewModel.RegisterdAppList.CollectionChanged += (o, e) => {
            Trace.WriteLine($"Collection changed: {e.Action}");
        };

#if WINDOWS || MACCATALYST
        viewModel.LoadDummyData();
#endif
        return;
    }

    #endregion

    #region Item template

    private static DataTemplate CreateRegisteredAppTemplate() {
        return new DataTemplate(() => {
            var icon = new Image();
            icon.SetBinding(Image.SourceProperty, nameof(AutoColorModeVM.RegisteredAppInfoData.Icon));

            var name = new Label();
            name.SetBinding(Label.TextProperty, nameof(AutoColorModeVM.RegisteredAppInfoData.DisplayName));

            var colorMode = new Label();
            colorMode.SetBinding(Label.TextProperty,
                $"{nameof(AutoColorModeVM.RegisteredAppInfoData.ColorMode)}.{nameof(AutoColorModeVM.ColorModeItem.DisplayText)}");

            return new HorizontalStackLayout { icon, name, colorMode };
        });
    }

    #endregion
}
