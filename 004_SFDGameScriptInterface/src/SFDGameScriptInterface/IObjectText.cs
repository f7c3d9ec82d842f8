/*
 * Text object whose string, Color, float scale and TextAlignment are each exposed as a getter and
 * setter pair.
 */
namespace SFDGameScriptInterface
{
    public abstract class IObjectText : IObject
    {
        public abstract string GetText();

        public abstract void SetText(string text);

        public abstract Color GetTextColor();

        public abstract void SetTextColor(Color textColor);

        public abstract float GetTextScale();

        public abstract void SetTextScale(float value);

        public abstract TextAlignment GetTextAlignment();

        public abstract void SetTextAlignment(TextAlignment value);
    }
}
