/*
 * Maps main toolbar commands to string codes through EnumMember values, which DataContract
 * serialization uses in place of member names. Several members share one code, and R-prefixed
 * members have their own codes between 584 and 606. The underlying integers are implicit and
 * follow declaration order, so ChooseLayout is 0 and EditGridLines is 1, and inserting or
 * reordering members shifts every later integer. The arrow, size and None members at the end carry
 * no code. ComVisible(false) keeps the enum out of what COM sees.
 */
namespace Rad.DotNetCtrls.Message
{
    using System.Runtime.InteropServices;
    using System.Runtime.Serialization;

    [ComVisible(false)]
    public enum MainToolbarCommand
    {
        /// <summary>
        /// The code is a string of digits and is unrelated to the enum's integer value:
        /// ChooseLayout is 0 as an integer but "123" when serialized.
        /// </summary>
        [EnumMember(Value = "123")]
        ChooseLayout,
        [EnumMember(Value = "140")]
        EditGridLines,
        [EnumMember(Value = "606")]
        REditGridLines,

        [EnumMember(Value = "128")]
        MonitorLayout,
        [EnumMember(Value = "596")]
        RMonitorLayout,

        /// <summary>
        /// HangingProtocol and SelectHP both carry "132", so the code alone does not tell which of
        /// the two was meant.
        /// </summary>
        [EnumMember(Value = "132")]
        HangingProtocol,
        [EnumMember(Value = "132")]
        SelectHP,
        [EnumMember(Value = "133")]
        SelectTemplate,
        [EnumMember(Value = "597")]
        RSelectHP,
        [EnumMember(Value = "598")]
        RSelectTemplate,

        /// <summary>
        /// The same sharing recurs in the area, drawing, annotation, key image and teaching file
        /// groups, where the group's leading member repeats the code of the member after it; here
        /// both members use "101".
        /// </summary>
        [EnumMember(Value = "101")]
        MeasurementAnnotation,
        [EnumMember(Value = "101")]
        LengthMeasurement,
        [EnumMember(Value = "102")]
        AngleMeasurement,
        [EnumMember(Value = "103")]
        CobbAngleMeasurement,
        [EnumMember(Value = "591")]
        RLengthMeasurement,
        [EnumMember(Value = "592")]
        RAngleMeasurement,
        [EnumMember(Value = "604")]
        RCobbAngleMeasurement,

        [EnumMember(Value = "104")]
        AreaMeasurementAnnotation,
        [EnumMember(Value = "104")]
        RectangleAreaMeasurement,
        [EnumMember(Value = "105")]
        EllipseAreaMeasurement,
        [EnumMember(Value = "106")]
        FreeHandAreaMeasurement,
        [EnumMember(Value = "593")]
        RRectangleAreaMeasurement,
        [EnumMember(Value = "594")]
        REllipseAreaMeasurement,
        [EnumMember(Value = "595")]
        RFreeHandAreaMeasurement,

        [EnumMember(Value = "107")]
        DrawingAnnotation,
        [EnumMember(Value = "107")]
        Text,
        [EnumMember(Value = "108")]
        Line,
        [EnumMember(Value = "109")]
        Arrow,
        [EnumMember(Value = "110")]
        Rectangle,
        [EnumMember(Value = "111")]
        Ellipse,
        [EnumMember(Value = "112")]
        FreeHand,
        [EnumMember(Value = "113")]
        AutoNumber,
        /// <summary>
        /// R codes do not follow the order of their counterparts: RText is "586", RLine is "585"
        /// and RArrow is "584".
        /// </summary>
        [EnumMember(Value = "586")]
        RText,
        [EnumMember(Value = "585")]
        RLine,
        [EnumMember(Value = "584")]
        RArrow,
        [EnumMember(Value = "587")]
        RRectangle,
        [EnumMember(Value = "588")]
        REllipse,
        [EnumMember(Value = "589")]
        RFreeHand,
        [EnumMember(Value = "590")]
        RAutoNumber,
        [EnumMember(Value = "114")]
        EditAnnotation,

        [EnumMember(Value = "136")]
        Annotation,
        [EnumMember(Value = "136")]
        SessionAnnotation,
        [EnumMember(Value = "137")]
        StoredAnnotation,
        [EnumMember(Value = "138")]
        AllAnnotation,
        [EnumMember(Value = "602")]
        RSessionAnnotation,
        [EnumMember(Value = "601")]
        RStoredAnnotation,
        [EnumMember(Value = "603")]
        RAllAnnotation,

        [EnumMember(Value = "115")]
        AutoWindowLevel,
        [EnumMember(Value = "116")]
        WindowLevel,
        [EnumMember(Value = "117")]
        Scale,
        [EnumMember(Value = "118")]
        Invert,
        [EnumMember(Value = "119")]
        Sharpen,
        [EnumMember(Value = "120")]
        Rotate,
        [EnumMember(Value = "121")]
        Flip,

        [EnumMember(Value = "126")]
        Preview,
        [EnumMember(Value = "125")]
        Scrapbook,
        [EnumMember(Value = "125")]
        KeyImages,
        [EnumMember(Value = "134")]
        TeachingFiles,
        [EnumMember(Value = "134")]
        TCE,
        [EnumMember(Value = "599")]
        RKeyImages,
        [EnumMember(Value = "600")]
        RTeachingFiles,

        [EnumMember(Value = "131")]
        Scout,
        [EnumMember(Value = "605")]
        RefSlice,

        [EnumMember(Value = "124")]
        Manager,
        [EnumMember(Value = "129")]
        QuitCase,
        [EnumMember(Value = "130")]
        NextCase,
        [EnumMember(Value = "135")]
        MIRCBrowser,

        [EnumMember(Value = "139")]
        GridLayoutWindow,

        /// <summary>
        /// From here to the end no member has an EnumMember value, so no numeric code is attached
        /// to these entries.
        /// </summary>
        ChooseLayoutDownArrow,
        HangingProtocolArrow,
        MeasurementToolArrow,
        AreaMeasurementToolArrow,
        DrawToolArrow,
        AnnotationArrow,
        ScrapbookArrow,
        ScoutArrow,
        Small,
        Medium,
        Large,
        ExtraLarge,
        /// <summary>
        /// None is the last member and has the largest integer value; it is not 0, so
        /// default(MainToolbarCommand) is ChooseLayout rather than None.
        /// </summary>
        None
    }
}
