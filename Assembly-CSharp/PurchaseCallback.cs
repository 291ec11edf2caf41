// The buy pane is handed the callback of CompilerGenerated.bl type that GUIController receives, so
// both names must be one delegate type.
global using PurchaseCallback = CompilerGenerated.bl;
