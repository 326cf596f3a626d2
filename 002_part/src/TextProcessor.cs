using UnityEngine;

/// <summary>
/// Sets the text of the TextMesh on its object: OnSetText translates English through
/// LanguageManager, the NoLocalizing setters put the text in as given, and the replace setters put
/// values in place of "XXX" (and "YYY") after translating. With autoTranslate the text the prefab
/// was made with is translated at Start, unless code has set a text before then.
/// </summary>
public class TextProcessor : MonoBehaviour {
	public bool autoTranslate = true;
	/// <summary>
	/// Width limit in pixels for a system font, and the colour used by languages that override it.
	/// </summary>
	public float maxHorizontalSize = 1000f;
	public Color overrideColour = Color.white;

	private TextMesh textMesh;
	private SysFontText sysFontText;
	private string baseFontName;
	private float baseCharacterSize;
	private bool textWasSet;

	// Looked up on first use, because callers set texts on objects that may not have woken yet.
	private TextMesh Mesh {
		get {
			if (textMesh == null) {
				textMesh = GetComponent<TextMesh>();
				baseFontName = textMesh.font != null ? textMesh.font.name : null;
				baseCharacterSize = textMesh.characterSize;
			}
			return textMesh;
		}
	}

	public string Text {
		get { return Mesh.text; }
		set { OnSetTextNoLocalizing(value); }
	}

	void Start() {
		if (autoTranslate && !textWasSet && !string.IsNullOrEmpty(Mesh.text)) {
			OnSetText(Mesh.text);
		}
		updateFontForCurrentLanguage();
	}

	public void OnSetText(string englishText) {
		setText(LanguageManager.Instance.getCurrentLanguageStringFromEnglishString(englishText));
	}

	public void OnSetTextNoLocalizing(string text) {
		setText(text);
	}

	public void OnSetTextNoLocalizing(int number) {
		setText(number.ToString());
	}

	public void OnSetTextWithSingleReplace(string englishText, string replacement) {
		setText(LanguageManager.Instance.getCurrentLanguageStringFromEnglishStringWithReplace(englishText, replacement));
	}

	public void OnSetTextWithDoubleReplace(string englishText, string replacementA, string replacementB) {
		setText(LanguageManager.Instance.getCurrentLanguageStringFromEnglishString(englishText).Replace("XXX", replacementA).Replace("YYY", replacementB));
	}

	private void setText(string text) {
		textWasSet = true;
		Mesh.text = text;
		if (sysFontText != null) {
			sysFontText.Text = text;
		}
	}

	/// <summary>
	/// Reapplies the current language's font, carrying the renderer's current colour over. Each
	/// call starts again from the prefab's size and replaces the system font text made before.
	/// </summary>
	public void updateFontForCurrentLanguage() {
		// A text mesh made without a font has nothing to swap.
		if (Mesh != null && baseFontName == null) {
			return;
		}
		if (sysFontText != null) {
			Destroy(sysFontText);
		}
		Mesh.characterSize = baseCharacterSize;
		sysFontText = LanguageManager.Instance.swapToCurrentFont(sysFontText, Mesh, renderer, baseFontName, maxHorizontalSize, overrideColour);
	}
}
