/*
 * Trigger variant holding a popup message string and a Color, each with a getter and setter.
 */
namespace SFDGameScriptInterface
{
    public abstract class IObjectPopupMessageTrigger : IObjectTrigger
    {
        public abstract string GetPopupMessage();

        public abstract void SetPopupMessage(string message);

        public abstract Color GetColor();

        public abstract void SetColor(Color color);
    }
}
