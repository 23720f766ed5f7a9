/*
 * Declares the COM interface that a COM client calls to drive the stack controls, with each method
 * pinned to a fixed DispId.
 */
using System;

namespace Rad.DotNetCtrls
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Compiled COM callers bind to the Guid and DispIds, so changing them breaks those callers;
    /// long parameters are 64-bit integers.
    /// </summary>
    [ComVisible(true)]
    [Guid("5EA61123-5BB1-4403-872C-7A7609639F4B")]
    public interface IStackExternalControls
    {
        [DispId(1)]
        void SetCaption([MarshalAs(UnmanagedType.BStr)] string value);

        [DispId(2)]
        void SetStackCount(long count);

        [DispId(3)]
        void SetToolbarSize([MarshalAs(UnmanagedType.BStr)]string toolbarName, [MarshalAs(UnmanagedType.BStr)]string size);

        [DispId(4)]
        void DisplayStackControls(long controlType);

        [DispId(5)]
        void SwapButton(long buttonID);

        [DispId(6)]
        void SetImagePos(long imagePos);

        [DispId(7)]
        void Focused(bool value);
        
        [DispId(8)]
        void ReplaceStackBar(long bReplace);

    }
}
