/*
 * Builds the view's XAML-defined controls in the constructor and adds no logic of its own.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Platform;

namespace ScreenInStyle.UI.Contents.Slicer;

public partial class IdentifyView : ContentView {

	public IdentifyView() {

		InitializeComponent();

	}

}
