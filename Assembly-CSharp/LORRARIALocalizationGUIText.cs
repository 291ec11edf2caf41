/*
 * Shows a translated string on a legacy GUIText component. On Awake it subscribes to the
 * localization manager's language-change event and fills the text, refills it whenever that event
 * fires, and unsubscribes when destroyed.
 */
using UnityEngine;

public class LORRARIALocalizationGUIText : MonoBehaviour {

	public GUIText GUITextComponent;
	[SerializeField] private string TranslationKey;
	[SerializeField] private bool IsAllCapitalize;
	
	void Awake () {
		LORRARIALocalizationManager.Instance.RegisterLanguageChangeEventHandler(OnChangeLanguageHandler);
		LocalizeComponent();
	}
	
	private void LocalizeComponent() {
		if(TranslationKey != null && GUITextComponent != null) {
			string translatedText = LORRARIALocalizationManager.Instance.GetTranslationForKey(TranslationKey);
			// A key with no translation makes the manager return null, which is written as is;
			// ToUpper is only called on a non-null result.
			GUITextComponent.text = IsAllCapitalize && translatedText != null ? translatedText.ToUpper() : translatedText;
		}
	} 
	
	public void OnChangeLanguageHandler(LORRARIALocalizationLanguage newLocalizationLanguage) {
		LocalizeComponent();
	}
	
	void OnDestroy() {
		LORRARIALocalizationManager.Instance.RemoveLanguageChangeEventHandler(OnChangeLanguageHandler);
	}
}
