// Stand-in for TextMeshPro (TMPro): text on a Graphic, measured plainly from its visible characters
// (rich-text tags left out) at half the font size each. Nothing is drawn.
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum FontStyles { Normal }
    public enum TextAlignmentOptions { Center, MidlineLeft }

    public class TMP_FontAsset
    {
        // The characters the font holds, set by the host.
        public string characters = "";

        public bool HasCharacter(char character, bool searchFallbacks, bool tryAddCharacter) { return characters.IndexOf(character) >= 0; }
    }

    public class TMP_Text : Graphic
    {
        public string text = "";
        public TMP_FontAsset font;
        public Material fontSharedMaterial;
        public FontStyles fontStyle;
        public TextAlignmentOptions alignment;
        public bool enableWordWrapping = true, enableAutoSizing;
        public float fontSize = 36f;

        public float preferredWidth { get { return GetPreferredValues(text).x; } }

        public Vector2 GetPreferredValues(string shown)
        {
            return new Vector2(Regex.Replace(shown ?? "", "<[^>]*>", "").Length * fontSize * 0.5f, fontSize);
        }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
