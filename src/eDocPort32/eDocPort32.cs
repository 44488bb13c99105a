/*
 * Declares the option enums that SetZenneliaState assigns on the printer's COM settings pages.
 * Each TypeIdentifier attribute ties an enum to a type in the COM type library by library GUID and
 * name, so the runtime treats the two as the same type. Members take their integer values from
 * their order, starting at 0, so that order must match the library.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace eDocPort32
{
    [TypeIdentifier("b975f5f2-0e11-40c3-b312-fa11e4dbbe75", "eDocPort32.actionTypes")]
    public enum actionTypes
    {
        /// <summary>
        /// Value 0, the action type written to the action page.
        /// </summary>
        typeActionProcess,
        typeActionViewer,
    }

    [TypeIdentifier("b975f5f2-0e11-40c3-b312-fa11e4dbbe75", "eDocPort32.layoutOrientation")]
    public enum layoutOrientation
    {
        /// <summary>
        /// Portrait is 0, the orientation written to the layout page.
        /// </summary>
        typeLayoutPortrait,
        typeLayoutLandscape,
        typeLayoutRotatedLandsacpe,
    }

    [TypeIdentifier("b975f5f2-0e11-40c3-b312-fa11e4dbbe75", "eDocPort32.pdfAutoRotate")]
    public enum pdfAutoRotate
    {
        /// <summary>
        /// None, value 0, is the rotation mode written.
        /// </summary>
        typePdfAutoRotateNone,
        typePdfAutoRotatePageByPage,
        typePdfAutoRotateAllPages,
    }

    [TypeIdentifier("b975f5f2-0e11-40c3-b312-fa11e4dbbe75", "eDocPort32.pdfBwCompressionMode")]
    public enum pdfBwCompressionMode
    {
        typePdfBwCompressionGroup3,
        typePdfBwCompressionGroup32d,
        /// <summary>
        /// Group 4 is value 2, the black-and-white compression written.
        /// </summary>
        typePdfBwCompressionGroup4,
        typePdfBwCompressionZip,
        typePdfBwCompressionRle,
    }

    [TypeIdentifier("b975f5f2-0e11-40c3-b312-fa11e4dbbe75", "eDocPort32.pdfColorCompressionMode")]
    public enum pdfColorCompressionMode
    {
        /// <summary>
        /// Auto, value 0, is used for both color and grayscale compression.
        /// </summary>
        typePdfColorCompressionAuto,
        typePdfColorCompressionJpegLow,
        typePdfColorCompressionJpegMediumLow,
        typePdfColorCompressionJpegMedium,
        typePdfColorCompressionJpegMediumHigh,
        typePdfColorCompressionJpegHigh,
        typePdfColorCompressionZip,
    }

    [TypeIdentifier("b975f5f2-0e11-40c3-b312-fa11e4dbbe75", "eDocPort32.pdfColorDownsample")]
    public enum pdfColorDownsample
    {
        /// <summary>
        /// Average, value 0, is written for all three downsample methods, though downsampling
        /// itself is disabled.
        /// </summary>
        typePdfColorDownsampleAverage,
        typePdfColorDownsampleBicubic,
        typePdfColorDownsampleSubsample,
    }

    [TypeIdentifier("b975f5f2-0e11-40c3-b312-fa11e4dbbe75", "eDocPort32.pdfColorSpace")]
    public enum pdfColorSpace
    {
        /// <summary>
        /// RGB, value 0, is the color space written.
        /// </summary>
        typePdfColorSpaceRgb,
        typePdfColorSpaceCmyk,
        typePdfColorSpaceGrayScale,
    }

    [TypeIdentifier("b975f5f2-0e11-40c3-b312-fa11e4dbbe75", "eDocPort32.pdfCompatibility")]
    public enum pdfCompatibility
    {
        typePdf12,
        typePdf13,
        /// <summary>
        /// Value 2; this is the compatibility level SetZenneliaState writes.
        /// </summary>
        typePdf14,
    }

    [TypeIdentifier("b975f5f2-0e11-40c3-b312-fa11e4dbbe75", "eDocPort32.pdfOverprint")]
    public enum pdfOverprint
    {
        /// <summary>
        /// NonZero, value 0, is the overprint mode written.
        /// </summary>
        typePdfOverprintNonZero,
        typePdfOverprintFull,
    }

    [TypeIdentifier("b975f5f2-0e11-40c3-b312-fa11e4dbbe75", "eDocPort32.savingMode")]
    public enum savingMode
    {
        typeSavingWithDialog,
        /// <summary>
        /// Value 1; the destination page uses it so that output goes to a set name and folder
        /// without a dialog.
        /// </summary>
        typeSavingAsNameAndFolder,
    }
}
