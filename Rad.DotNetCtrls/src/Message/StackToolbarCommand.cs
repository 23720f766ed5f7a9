/*
 * Maps stack toolbar commands to string codes through EnumMember values, which DataContract
 * serialization reads. Codes are local to this enum: "101" is ChooseLayout here, while the main
 * toolbar enum uses "101" for measurement. Integers are implicit and follow declaration order, so
 * inserting a member shifts every later integer value.
 */
using System.Collections.Generic;

namespace Rad.DotNetCtrls.Message
{
    using System.Runtime.InteropServices;
    using System.Runtime.Serialization;

    [ComVisible(false)]
    public enum StackToolbarCommand
    {
        [EnumMember(Value = "101")]
        ChooseLayout,
        [EnumMember(Value = "102")]
        PageUp,
        [EnumMember(Value = "103")]
        PageDown,
        [EnumMember(Value = "104")]
        Close,
        /// <summary>
        /// Codes in the 22xx range do not follow declaration order: Link is "2245" while Unlink is
        /// "2255".
        /// </summary>
        [EnumMember(Value = "2229")]
        CineStart,
        [EnumMember(Value = "2230")]
        CineStop,
        [EnumMember(Value = "2245")]
        Link,
        [EnumMember(Value = "2255")]
        Unlink,
        [EnumMember(Value = "2246")]
        Copy,
        [EnumMember(Value = "2250")]
        Mark,
        [EnumMember(Value = "2251")]
        UnMark,
        [EnumMember(Value = "2248")]
        UpdateOn,
        [EnumMember(Value = "2256")]
        UpdateOff,
        [EnumMember(Value = "2254")]
        Report,
        [EnumMember(Value = "2237")]
        SeriesLayout,
        [EnumMember(Value = "2271")]
        FullScreenLayout,
        [EnumMember(Value = "2272")]
        Stack,
        /// <summary>
        /// Unlike the members around them, the four size members carry no code.
        /// </summary>
        Small,
        Medium,
        Large,
        ExtraLarge,
        [EnumMember(Value = "200")]
        ECGGridOn,
        [EnumMember(Value = "201")]
        ECGGridOff,
        [EnumMember(Value = "202")]
        ZoomIn,
        [EnumMember(Value = "203")]
        ZoomOut,
        [EnumMember(Value = "204")]
        FitHeight,
        [EnumMember(Value = "205")]
        FitWidth,
        [EnumMember(Value = "206")]
        CenterFill,
        [EnumMember(Value = "207")]
        TopLeft,
        [EnumMember(Value = "208")]
        FirstPage,
        [EnumMember(Value = "209")]
        LastPage,
        [EnumMember(Value = "210")]
        PrevPage,
        [EnumMember(Value = "211")]
        NextPage,
        /// <summary>
        /// None comes last and has no code; default(StackToolbarCommand) is ChooseLayout, not None.
        /// </summary>
        None
    }
}
