/* Stand-in for user32.dll under Mono: plain replacement written for this project.
 * SFD.Input (005_SFDGameXNA) calls ToAscii and GetKeyboardState; the XNA stand-in (stubs/Xna) passes the game
 * window's key state in with SetKeyboardState. ToAscii gives the character of a key on a US keyboard layout:
 * letters, digits, space, punctuation, the number pad and the control keys, with Shift, Caps Lock and Ctrl. */
#include <string.h>

#define VK_SHIFT 0x10
#define VK_CONTROL 0x11
#define VK_MENU 0x12
#define VK_CAPITAL 0x14

static unsigned char s_keyState[256];

int GetKeyboardState(unsigned char *lpKeyState)
{
    memcpy(lpKeyState, s_keyState, sizeof(s_keyState));
    return 1;
}

int SetKeyboardState(const unsigned char *lpKeyState)
{
    memcpy(s_keyState, lpKeyState, sizeof(s_keyState));
    return 1;
}

static int KeyChar(unsigned int vk, int shift, int caps)
{
    static const char shiftedDigits[] = ")!@#$%^&*(";

    if (vk >= 'A' && vk <= 'Z')
    {
        return (shift ^ caps) ? (int)vk : (int)vk + ('a' - 'A');
    }
    if (vk >= '0' && vk <= '9')
    {
        return shift ? shiftedDigits[vk - '0'] : (int)vk;
    }
    if (vk >= 0x60 && vk <= 0x69)
    {
        return '0' + (int)(vk - 0x60);
    }
    switch (vk)
    {
        case 0x08: return '\b';
        case 0x09: return '\t';
        case 0x0D: return '\r';
        case 0x1B: return 0x1B;
        case 0x20: return ' ';
        case 0x6A: return '*';
        case 0x6B: return '+';
        case 0x6D: return '-';
        case 0x6E: return '.';
        case 0x6F: return '/';
        case 0xBA: return shift ? ':' : ';';
        case 0xBB: return shift ? '+' : '=';
        case 0xBC: return shift ? '<' : ',';
        case 0xBD: return shift ? '_' : '-';
        case 0xBE: return shift ? '>' : '.';
        case 0xBF: return shift ? '?' : '/';
        case 0xC0: return shift ? '~' : '`';
        case 0xDB: return shift ? '{' : '[';
        case 0xDC: return shift ? '|' : '\\';
        case 0xDD: return shift ? '}' : ']';
        case 0xDE: return shift ? '"' : '\'';
        case 0xE2: return shift ? '|' : '\\';
        default: return 0;
    }
}

int ToAscii(unsigned int uVirtKey, unsigned int uScanCode, const unsigned char *lpKeyState, char *lpChar, unsigned int uFlags)
{
    int shift = lpKeyState != 0 && (lpKeyState[VK_SHIFT] & 0x80) != 0;
    int ctrl = lpKeyState != 0 && (lpKeyState[VK_CONTROL] & 0x80) != 0;
    int alt = lpKeyState != 0 && (lpKeyState[VK_MENU] & 0x80) != 0;
    int caps = lpKeyState != 0 && (lpKeyState[VK_CAPITAL] & 0x01) != 0;
    int c;

    if (uVirtKey > 0xFF || alt)
    {
        return 0;
    }
    if (ctrl)
    {
        if (uVirtKey < 'A' || uVirtKey > 'Z')
        {
            return 0;
        }
        c = (int)(uVirtKey - 'A' + 1);
    }
    else
    {
        c = KeyChar(uVirtKey, shift, caps);
    }
    if (c == 0)
    {
        return 0;
    }
    lpChar[0] = (char)c;
    lpChar[1] = 0;
    return 1;
}
