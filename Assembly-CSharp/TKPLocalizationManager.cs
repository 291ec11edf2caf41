// The localization manager is known to most callers by this name.
global using TKPLocalizationManager = LORRARIALocalizationManager;
