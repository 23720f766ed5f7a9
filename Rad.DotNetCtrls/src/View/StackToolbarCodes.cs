namespace Rad.DotNetCtrls.View
{
    /// <summary>
    /// Grid colours the host passes to SetEcgGridColorChanged, in the order of the grid images.
    /// </summary>
    public enum GridType
    {
        GT_RED,
        GT_GREEN,
        GT_BLUE,
        GT_BLACK,
        GT_GREY
    }

    /// <summary>
    /// Image kinds the host passes to DisplayStackControls. 0 is left for images that keep every
    /// stack button (the switch's default).
    /// </summary>
    public enum ImageType
    {
        ECG_WAVE = 1,
        ECHO_CARD,
        OCULAR_PHOTO,
        ULTRA_SOUND,
        VISUAL_FIELD,
        VIDEO_FUNDUS_BASE
    }

    /// <summary>
    /// Buttons the host swaps with SwapButton: each id is the code of the StackToolbarCommand whose
    /// image the button then shows.
    /// </summary>
    public enum StackToolbarButtonID
    {
        SB_CINE_ON = 2229,
        SB_CINE_OFF = 2230,
        SB_LINK_ON = 2245,
        SB_LINK_OFF = 2255,
        SB_MARK_ON = 2250,
        SB_MARK_OFF = 2251,
        SB_UPDATE_ON = 2248,
        SB_UPDATE_OFF = 2256,
        SB_REPORT = 2254,
        SB_SERIES_LAYOUT = 2237,
        SB_FULLSCREEN_LAYOUT = 2271
    }
}
