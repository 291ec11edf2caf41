/*
 * Shows a translated string on a UI Text component. Awake subscribes to the manager's
 * language-change event and fills the text, each event refills it, and OnDestroy unsubscribes.
 */
using UnityEngine;

public class LORRARIALocalizationText : MonoBehaviour {
	public UnityEngine.UI.Text TextComponent;
	[SerializeField] private string TranslationKey;
	[SerializeField] private bool IsAllCapitalize;

	void Awake () {
		LORRARIALocalizationManager.Instance.RegisterLanguageChangeEventHandler(OnChangeLanguageHandler);
		LocalizeComponent();
	}
	
	private void LocalizeComponent() {
		if(TranslationKey != null && TextComponent != null) {
			string translatedText = LORRARIALocalizationManager.Instance.GetTranslationForKey(TranslationKey);
			// A missing key yields null from the manager, which clears the text; upper-casing only
			// runs on a non-null result.
			TextComponent.text = IsAllCapitalize && translatedText != null ? translatedText.ToUpper() : translatedText;
		}
	} 
	
	public void OnChangeLanguageHandler(LORRARIALocalizationLanguage newLocalizationLanguage) {
		LocalizeComponent();
	}
	
	void OnDestroy() {
		LORRARIALocalizationManager.Instance.RemoveLanguageChangeEventHandler(OnChangeLanguageHandler);
	}
}
