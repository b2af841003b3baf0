/*
 * Pairs a menu label with the action that runs when it is clicked.
 */
namespace ScreenInStyle.UI;

record MenuItem(string Label, Action Action);
