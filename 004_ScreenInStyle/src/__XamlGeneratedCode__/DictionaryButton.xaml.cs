/*
 * Builds the visual tree for a button template: a grid holding a filled sector shape, an arrow
 * shape and a content presenter. The grid's enabled state follows the nearest ContentView
 * ancestor. One visual state group switches the fills of both shapes by name. Every colour comes
 * from FindStaticResource, which searches the parentValues objects and then the application
 * resources.
 */
using System.Collections.Generic;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Shapes;

namespace __XamlGeneratedCode__ {
    public partial class __Type2BFFFF8F9D4DE6FC : global::Microsoft.Maui.Controls.ResourceDictionary {
        
        private sealed partial class cc {
            
            internal object LoadDataTemplate() {
                var grid = new Grid();
                // The shapes are registered in this grid's own name scope so that the Setter
                // TargetName values "ButtonSector" and "Arrow" resolve inside each built grid.
                var nameScope = new NameScope();
                NameScope.SetNameScope(grid, nameScope);

                var buttonSector = new Path { StyleId = "ButtonSector" };
                ((INameScope)nameScope).RegisterName("ButtonSector", buttonSector);
                var arrow = new Path { StyleId = "Arrow" };
                ((INameScope)nameScope).RegisterName("Arrow", arrow);
                var presenter = new ContentPresenter();

                // A disabled ContentView ancestor therefore also disables this grid.
                grid.SetBinding(VisualElement.IsEnabledProperty,
                    new Binding("IsEnabled", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(ContentView))));

                var stateGroup = new VisualStateGroup();
                // Each state supplies the sector fill key first and the arrow fill key second.
                // Normal reuses the keys of the initial fills set below.
                stateGroup.States.Add(CreateButtonState("Normal", "colorComboBoxToggleBorder", "colorComboBoxArrow"));
                stateGroup.States.Add(CreateButtonState("Disabled", "colorDisabledForeground", "colorDisabledBackground"));
                stateGroup.States.Add(CreateButtonState("PointerOver", "colorMouseOverForegroundForComboBox", "colorMouseOverBackgroundForComboBox"));
                VisualStateManager.GetVisualStateGroups(grid).Add(stateGroup);

                buttonSector.SetValue(Shape.FillProperty, FindStaticResource("colorComboBoxToggleBorder"));
                buttonSector.WidthRequest = 65.0;
                buttonSector.HeightRequest = 65.0;
                buttonSector.HorizontalOptions = LayoutOptions.Start;
                buttonSector.VerticalOptions = LayoutOptions.Start;
                // The path goes from (0,0) down to (0,65), then a radius-65 arc runs to (65,0) and
                // the figure closes. The shape fits the 65 by 65 request.
                buttonSector.Data = (Geometry)new PathGeometryConverter().ConvertFromInvariantString("M0,0 L0,65 A 65,65 0 0,0 65,0Z");
                buttonSector.StrokeThickness = 0.0;
                grid.Children.Add(buttonSector);

                arrow.SetValue(Shape.FillProperty, FindStaticResource("colorComboBoxArrow"));
                arrow.WidthRequest = 38.0;
                arrow.HeightRequest = 38.0;
                // With Stretch.None the arrow keeps its raw coordinates and is not scaled to the
                // 38 by 38 box.
                arrow.Aspect = Stretch.None;
                arrow.HorizontalOptions = LayoutOptions.Start;
                arrow.VerticalOptions = LayoutOptions.Start;
                // Traces an L shape 3 units thick along the right and bottom edges, from
                // coordinate 20 to 38.
                arrow.Data = (Geometry)new PathGeometryConverter().ConvertFromInvariantString("M38,38 L38,20 35,20 35,35 20,35 20,38z");
                arrow.StrokeThickness = 0.0;
                grid.Children.Add(arrow);

                presenter.HorizontalOptions = LayoutOptions.Center;
                presenter.VerticalOptions = LayoutOptions.Center;
                // The presenter is added last, so it draws above both shapes.
                grid.Children.Add(presenter);

                return grid;
            }

            /// <summary>
            /// Builds one named state whose two Setters resolve their colours immediately, so later
            /// changes to the resources do not reach an existing state.
            /// </summary>
            private VisualState CreateButtonState(string name, string sectorFillKey, string arrowFillKey) {
                var state = new VisualState { Name = name };
                state.Setters.Add(new Setter {
                    Property = Shape.FillProperty,
                    Value = FindStaticResource(sectorFillKey),
                    TargetName = "ButtonSector"
                });
                state.Setters.Add(new Setter {
                    Property = Shape.FillProperty,
                    Value = FindStaticResource(arrowFillKey),
                    TargetName = "Arrow"
                });
                return state;
            }

            /// <summary>
            /// Parents are checked in sequence order, and the first match wins. For each parent,
            /// its own dictionary is checked first, then its Resources, but only if they have
            /// already been created.
            /// </summary>
            private object FindStaticResource(string key) {
                if (parentValues != null) {
                    foreach (var parent in parentValues) {
                        if (parent is ResourceDictionary dictionary && dictionary.TryGetValue(key, out var value)) {
                            return value;
                        }
                        if (parent is IResourcesProvider provider && provider.IsResourcesCreated && provider.Resources.TryGetValue(key, out value)) {
                            return value;
                        }
                    }
                }
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var applicationValue)) {
                    return applicationValue;
                }
                // This is reached when neither the parents nor the application has the key, or
                // when there is no current application.
                throw new KeyNotFoundException("StaticResource not found for key " + key);
            }
        }
    }
}
