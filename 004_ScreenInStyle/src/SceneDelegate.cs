/*
 * Registers the MAUI scene delegate with Objective-C under the name SceneDelegate.
 */
namespace ScreenInStyle;

using Foundation;
using Microsoft.Maui;

[Register("SceneDelegate")]
public class SceneDelegate : MauiUISceneDelegate
{
}
