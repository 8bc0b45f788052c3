/*
 * Names key codes for KeyEvents.Get and EventTable, which cast them to int so that each code maps
 * to one begin/end event kind.
 */
namespace Jallador.Runtime
{
    /// <summary>
    /// Key codes, with the values of the WinForms <c>Keys</c> key codes (so <c>(int)e.KeyCode</c> converts),
    /// one name per code and no modifier flags.
    /// </summary>
    public enum Keys
    {
        /// <summary>
        /// Members without a value count up by one from the member before, so the explicit values
        /// mark the gaps between runs.
        /// </summary>
        None = 0, LButton, RButton, Cancel, MButton, XButton1, XButton2,
        Back = 8, Tab, LineFeed, Clear = 12, Enter,
        ShiftKey = 16, ControlKey, Menu, Pause, CapsLock, KanaMode, JunjaMode = 23, FinalMode, HanjaMode,
        Escape = 27, IMEConvert, IMENonconvert, IMEAccept, IMEModeChange,
        /// <summary>
        /// Counting on from Escape = 27 gives Space 32 and Help 47, so D0 below lands on 48 and D9
        /// on 57.
        /// </summary>
        Space, PageUp, PageDown, End, Home, Left, Up, Right, Down, Select, Print, Execute, PrintScreen, Insert, Delete, Help,
        D0, D1, D2, D3, D4, D5, D6, D7, D8, D9,
        A = 65, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LWin, RWin, Apps, Sleep = 95,
        NumPad0, NumPad1, NumPad2, NumPad3, NumPad4, NumPad5, NumPad6, NumPad7, NumPad8, NumPad9,
        Multiply, Add, Separator, Subtract, Decimal, Divide,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15, F16, F17, F18, F19, F20, F21, F22, F23, F24,
        NumLock = 144, Scroll,
        LShiftKey = 160, RShiftKey, LControlKey, RControlKey, LMenu, RMenu,
        BrowserBack, BrowserForward, BrowserRefresh, BrowserStop, BrowserSearch, BrowserFavorites, BrowserHome,
        VolumeMute, VolumeDown, VolumeUp, MediaNextTrack, MediaPreviousTrack, MediaStop, MediaPlayPause,
        LaunchMail, SelectMedia, LaunchApplication1, LaunchApplication2,
        OemSemicolon = 186, Oemplus, Oemcomma, OemMinus, OemPeriod, OemQuestion, Oemtilde,
        OemOpenBrackets = 219, OemPipe, OemCloseBrackets, OemQuotes, Oem8, OemBackslash = 226,
        /// <summary>
        /// A member inserted without a value shifts every implicit code after it; here Attn = 246
        /// runs on to OemClear at 254.
        /// </summary>
        ProcessKey = 229, Packet = 231, Attn = 246, Crsel, Exsel, EraseEof, Play, Zoom, NoName, Pa1, OemClear
    }
}
