/*
 * Declares the COM contracts that unmanaged clients use to drive the controls and to exchange
 * query and report data. The Guid fixes each interface's identity and the DispId fixes each
 * member's dispatch number. Late-bound callers rely on both, so renumbering or reusing either
 * breaks existing clients. The event interfaces are IDispatch-only, so a sink receives callbacks
 * by DispId. The data interfaces are dual, so they can be reached both by vtable and by name.
 * IRadHL7Message ties the user, patient, case and report objects together and returns its outcome
 * through an out RadHL7Result.
 */
using System;
using System.Runtime.InteropServices;

namespace Rad.DotNetCtrls
{
    /// <summary>
    /// Event source for the toolbar control. Both callbacks carry only an Int64 id, so the sink has
    /// to look up any further state itself.
    /// </summary>
    [ComVisible(true)]
    [Guid("3D3412CB-52C2-4914-B1E9-FD0EC3F2A8FD")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IAxExternalControlsEvents
    {
        [DispId(1)]
        void ModeChanged(Int64 id);
        [DispId(2)]
        void ToolbarSizeChanged(Int64 id);
    }

    /// <summary>
    /// Has no InterfaceType attribute, so interop's default (dual) applies. PressEnableButton sets
    /// the enabled and pressed states in one call, where EnableButton and PressButton each set only
    /// one of them.
    /// </summary>
    [ComVisible(true)]
    [Guid("523596E3-A04A-40c3-99D6-26D606647A3C")]
    public interface IAxExternalControls
    {
        [DispId(1)]
        void PressButton(Int64 id, bool enable);
        [DispId(2)]
        void SetViewMode(string viewmode);
        [DispId(3)]
        void DefaultToolbarSize(Int64 size);
        [DispId(4)]
        void ShowButton(Int64 id, bool isEnable); 
        [DispId(5)]
        void EnableButton(Int64 id, bool isEnable); 
        [DispId(6)]
        void PressEnableButton(Int64 id, bool isEnable, bool isPress);
     }

    /// <summary>
    /// Every member here is a read-write string, so no typed validation happens at the COM
    /// boundary.
    /// </summary>
    [ComVisible(true)]
    [Guid("BA3D1DC8-B17B-4634-B9C0-D7A9208246AA")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IRadUser
    {
        [DispId(1)]
        string DUZ { get; set; }
        [DispId(2)]
        string Name { get; set; }
        [DispId(3)]
        string Type { get; set; }
        [DispId(4)]
        string VIXSiteId { get; set; }
        [DispId(5)]
        string SiteName { get; set; }
    }

    [ComVisible( true )]
    [Guid( "C0A85212-0F4C-425B-AFD3-6CFD2636ABD8" )]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IRadPatient {
      [DispId( 1 )]
      string DFN { get; set; }

      [DispId( 2 )]
      string Name { get; set; }

      [DispId( 3 )]
      string SSN { get; set; }
    }

 [ComVisible( true )]
    [Guid( "1F27C3B6-BA4C-4439-A84D-55ADC2C58EEF" )]
    [InterfaceType( ComInterfaceType.InterfaceIsIDispatch )]
    public interface IRadDynamicQueryEvents
    {
        /// <summary>
        /// The handler answers through the out response, so the raiser reads the reply from the
        /// sink synchronously once the call returns.
        /// </summary>
        [DispId( 1 )]
        void Query( QUERY_TXID txId, Object input, out String response );

      
        /// <summary>
        /// Takes a QUERY_REQID, not the QUERY_TXID that Query uses.
        /// </summary>
        [DispId( 2 )]
        void Close( QUERY_REQID reqId );
    }

    [ComVisible( true )]
    [Guid( "4F1087FF-EF23-45BE-B700-4F8BA975FDB2" )]
    public interface IRadDynamicQuery
    {
        [DispId( 1 )]
        String QueryPrompts { get; set; }
    }

    [ComVisible( true )]
    [Guid( "1056F2C3-87AF-4CAA-A227-82454F276DD8" )]
    [InterfaceType( ComInterfaceType.InterfaceIsDual )]
    public interface IRadCase
    {
        [DispId( 1 )]
        String Id { get; set; }

        [DispId( 2 )]
        String CPT { get; set; }

        [DispId( 3 )]
        String Procedure { get; set; }

        [DispId( 4 )]
        String ExamPtr { get; set; }
    }

    [ComVisible( true )]
    [Guid( "11F69F5C-6E94-497F-AE08-23DB090AA864" )]
    [InterfaceType( ComInterfaceType.InterfaceIsDual )]
    public interface IRadHL7Message
    {
        /// <summary>
        /// These properties are typed as the concrete classes, not the IRad* interfaces, so COM
        /// clients see the class types.
        /// </summary>
        [DispId( 1 )]
        RadUser User { get; set; }

        [DispId( 2 )]
        RadPatient Patient { get; set; }

        [DispId( 3 )]
        RadCase Case { get; set; }

        [DispId( 4 )]
        RadReport Report { get; set; }

        /// <summary>
        /// Reports its outcome through the out RadHL7Result instead of a return value.
        /// </summary>
        [DispId( 5 )]
        void Send( String host, Int32 port, out RadHL7Result result );

        [DispId( 6 )]
        String SendingApplication { get; set; }
    }

    [ComVisible( true )]
    [Guid( "76D7101C-E49B-4CCE-BF91-EC48F595B6EC" )]
    [InterfaceType( ComInterfaceType.InterfaceIsDual )]
    public interface IRadHL7Result
    {
        [DispId( 1 )]
        Boolean Success { get; set; }

        [DispId( 2 )]
        String Message { get; set; }
    }

    [ComVisible( true )]
    [Guid( "5F055133-4EED-4277-900A-D5565B2E3859" )]
    [InterfaceType( ComInterfaceType.InterfaceIsDual )]
    public interface IRadReport
    {
        [DispId( 1 )]
        String Report { get; set; }

        [DispId( 2 )]
        String Impression { get; set; }

        /// <summary>
        /// This is the only array-typed member among these interfaces.
        /// </summary>
        [DispId( 3 )]
        String[] DiagnosticCode { get; set; }

        [DispId( 4 )]
        String Status { get; set; }

        [DispId( 5 )]
        Boolean IsDevlopment { get; set; }
    }
}
