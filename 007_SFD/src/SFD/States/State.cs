/*
 * Named states numbered 0 to 7 in declaration order, Loading first and Unknown last.
 */
namespace SFD.States;

public enum State
{
    Loading,
    Editor,
    EditorTestRun,
    Game,
    DSHome,
    MainMenu,
    Tutorial,
    Unknown
}
