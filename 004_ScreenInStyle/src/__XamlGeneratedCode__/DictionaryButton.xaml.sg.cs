/*
 * Builds the visual tree for a flat button that draws a horizontal bar: a grid holds a
 * square-cornered border as the background and a path drawn over it. The grid's enabled flag
 * follows the nearest ContentView ancestor. Visual states for disabled and pointer-over swap the
 * border's background and the path's fill, reaching both children by the names registered in the
 * grid's name scope. Every color comes from FindResource, which searches parentValues, then the
 * application's resources, and throws if a key is found in neither.
 */
namespace __XamlGeneratedCode__ {
    using System.Collections.Generic;
    using Microsoft.Maui;
    using Microsoft.Maui.Controls;
    using Microsoft.Maui.Controls.Internals;
    using Microsoft.Maui.Controls.Shapes;
    using Microsoft.Maui.Graphics;

    public partial class __Type2BFFFF8F9D4DE6FC {

        private sealed partial class cb {

            /// <summary>
            /// Each call creates a new grid with its own children and visual state group, so no
            /// elements are shared between the trees it returns.
            /// </summary>
            internal object LoadDataTemplate() {
                var buttonGrid = new Grid();
                var nameScope = new NameScope();
                // The name scope is attached to the grid so that setters with a TargetName can
                // resolve decButtonBorder and decButtonPath; the registered names must match those
                // TargetName strings exactly.
                NameScope.SetNameScope(buttonGrid, nameScope);

                var decButtonBorder = new Border();
                ((INameScope)nameScope).RegisterName("decButtonBorder", decButtonBorder);
                // StyleId is set to the registered name only when nothing has set it already.
                if (decButtonBorder.StyleId == null) {
                    decButtonBorder.StyleId = "decButtonBorder";
                }
                var borderShape = new RoundRectangle();

                var decButtonPath = new Microsoft.Maui.Controls.Shapes.Path();
                ((INameScope)nameScope).RegisterName("decButtonPath", decButtonPath);
                if (decButtonPath.StyleId == null) {
                    decButtonPath.StyleId = "decButtonPath";
                }

                // When the nearest ContentView ancestor is disabled, the grid's IsEnabled becomes
                // false, which moves the grid into the Disabled state defined below.
                var enabledSource = new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(ContentView));
                buttonGrid.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsEnabled", source: enabledSource));

                var group = new VisualStateGroup();

                // Normal has no setters, so entering it removes the other states' overrides and
                // the border and path return to the base values set further down.
                var normalState = new VisualState();
                normalState.Name = "Normal";
                group.States.Add(normalState);

                var disabledState = new VisualState();
                disabledState.Name = "Disabled";
                var disabledBackground = new Setter();
                disabledBackground.TargetName = "decButtonBorder";
                disabledBackground.Property = VisualElement.BackgroundProperty;
                disabledBackground.Value = FindResource("colorDisabledBackgroundForPlusMinus");
                disabledState.Setters.Add(disabledBackground);
                var disabledForeground = new Setter();
                disabledForeground.TargetName = "decButtonPath";
                disabledForeground.Property = Shape.FillProperty;
                disabledForeground.Value = FindResource("colorDisabledForegroundForPlusMinus");
                disabledState.Setters.Add(disabledForeground);
                group.States.Add(disabledState);

                var pointerOverState = new VisualState();
                pointerOverState.Name = "PointerOver";
                var pointerOverBackground = new Setter();
                pointerOverBackground.TargetName = "decButtonBorder";
                pointerOverBackground.Property = VisualElement.BackgroundProperty;
                pointerOverBackground.Value = FindResource("colorMouseOverBackgroundForPlusMinus");
                pointerOverState.Setters.Add(pointerOverBackground);
                var pointerOverForeground = new Setter();
                pointerOverForeground.TargetName = "decButtonPath";
                pointerOverForeground.Property = Shape.FillProperty;
                pointerOverForeground.Value = FindResource("colorMouseOverForegroundForPlusMinus");
                pointerOverState.Setters.Add(pointerOverForeground);
                group.States.Add(pointerOverState);

                // The group is attached to the grid, whose enabled and pointer state select the
                // active state; the setters then reach into the children through the name scope.
                VisualStateManager.GetVisualStateGroups(buttonGrid).Add(group);

                // Both children sit in column 0 of the same cell, so the path, added later, is
                // drawn on top of the border.
                decButtonBorder.SetValue(Grid.ColumnProperty, 0);
                // Any of the six color keys missing from every searched source makes FindResource
                // throw, and the whole template load fails.
                decButtonBorder.SetValue(VisualElement.BackgroundProperty, FindResource("colorBackgroundForPlusMinus"));
                decButtonBorder.SetValue(Border.StrokeThicknessProperty, 0d);
                borderShape.SetValue(RoundRectangle.CornerRadiusProperty, new CornerRadius(0d));
                decButtonBorder.SetValue(Border.ContentProperty, borderShape);
                buttonGrid.Children.Add(decButtonBorder);

                decButtonPath.SetValue(Grid.ColumnProperty, 0);
                decButtonPath.SetValue(VisualElement.WidthRequestProperty, 26d);
                decButtonPath.SetValue(VisualElement.HeightRequestProperty, 26d);
                decButtonPath.SetValue(View.MarginProperty, new Thickness(0d, 0d, 0d, 0d));
                decButtonPath.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                decButtonPath.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
                decButtonPath.SetValue(Shape.FillProperty, FindResource("colorForegroundForPlusMinus"));

                var geometryGroup = new GeometryGroup();
                geometryGroup.SetValue(GeometryGroup.FillRuleProperty, FillRule.Nonzero);
                var bar = new RectangleGeometry();
                // Inside the 26 by 26 path the bar spans the full width and runs from y 11 to y
                // 14, so its center at 12.5 sits just above the box's middle at 13.
                bar.SetValue(RectangleGeometry.RectProperty, new Rect(0d, 11d, 26d, 3d));
                geometryGroup.Children.Add(bar);
                decButtonPath.SetValue(Microsoft.Maui.Controls.Shapes.Path.DataProperty, geometryGroup);
                buttonGrid.Children.Add(decButtonPath);

                return buttonGrid;
            }

            /// <summary>
            /// Entries in parentValues are searched in order and the first match wins: a
            /// ResourceDictionary is checked directly, and a VisualElement through its Resources.
            /// </summary>
            private object FindResource(string key) {
                foreach (var parent in parentValues) {
                    if (parent is ResourceDictionary dictionary && dictionary.TryGetValue(key, out var dictionaryValue)) {
                        return dictionaryValue;
                    }
                    if (parent is VisualElement element && element.Resources.TryGetValue(key, out var elementValue)) {
                        return elementValue;
                    }
                }
                // Without a current application, the lookup skips straight to the exception, which
                // names the missing key.
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var applicationValue)) {
                    return applicationValue;
                }
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }
        }
    }
}
