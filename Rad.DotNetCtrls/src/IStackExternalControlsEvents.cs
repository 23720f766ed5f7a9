/*
 * Declares the IDispatch event interface on which COM clients receive stack control notifications,
 * each matched by its DispId.
 */
using System;

namespace Rad.DotNetCtrls
{
    using System.Runtime.InteropServices;

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("2A8DEAEB-B9BD-4293-ABC4-0A934ED34DF4")]
    public interface IStackExternalControlsEvents
    {
        [DispId(1)]
        void StackModeChangeEvent(long id);

        [DispId(2)]
        void ToolMenuEvent(long id);

        /// <summary>
        /// These string parameters carry no MarshalAs, so COM's default BSTR marshaling applies.
        /// </summary>
        [DispId(3)]
        void SizeChangedEvent(string mainbarSize, string stackbarSize, string toolbarName, string sizeName);

        [DispId(4)]
        void DragandDropEvent(long buttonID);
    }
}
