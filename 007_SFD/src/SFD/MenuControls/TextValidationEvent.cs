/*
 * Handler signature taking the text to validate and a TextValidationEventArgs.
 */
namespace SFD.MenuControls;

public delegate void TextValidationEvent(string textToValidate, TextValidationEventArgs e);
