/*
 * Declares the eDocPort32 COM interfaces that the PDF printer tool works through. Port counts the
 * printers, names them by index, exports a printer's settings as XML, and hands out four settings
 * pages for a printer name. Each page pairs ReadSettings and WriteSettings with typed properties.
 */
using System.Runtime.InteropServices;

namespace eDocPort32
{
    /// <summary>
    /// Local copies of the COM type library's interfaces, matched to it like the enums beside them.
    /// They hold only the members the PDF printer tool calls.
    /// </summary>
    [TypeIdentifier("b975f5f2-0e11-40c3-b312-fa11e4dbbe75", "eDocPort32.Port")]
    public interface Port
    {
        /// <summary>
        /// GetPrinterNameFromIndex takes a short index, the same type as this count.
        /// </summary>
        short GetPrintersCount();
        string GetPrinterNameFromIndex(short index);
        string SettingsToXmlString(string printer);
        ActionPage GetActionPage(string printer);
        DestinationPage GetDestinationPage(string printer);
        LayoutPage GetLayoutPage(string printer);
        PdfPage GetPdfPage(string printer);
    }

    /// <summary>
    /// All five interfaces use the type library's id as their scope and differ only in the
    /// identifier. The runtime matches interfaces on this pair for type equivalence.
    /// </summary>
    [TypeIdentifier("b975f5f2-0e11-40c3-b312-fa11e4dbbe75", "eDocPort32.ActionPage")]
    public interface ActionPage
    {
        void ReadSettings();
        void WriteSettings();
        bool fireEvents { get; set; }
        actionTypes actionType { get; set; }
    }

    [TypeIdentifier("b975f5f2-0e11-40c3-b312-fa11e4dbbe75", "eDocPort32.DestinationPage")]
    public interface DestinationPage
    {
        void ReadSettings();
        void WriteSettings();
        savingMode savingMode { get; set; }
        string fileType { get; set; }
        string destinationFolder { get; set; }
        string fileName { get; set; }
    }

    [TypeIdentifier("b975f5f2-0e11-40c3-b312-fa11e4dbbe75", "eDocPort32.LayoutPage")]
    public interface LayoutPage
    {
        void ReadSettings();
        void WriteSettings();
        /// <summary>
        /// This flag is an int, though the flags on the other pages are bool.
        /// </summary>
        int useApplicationPaperSettings { get; set; }
        string paperSizeName { get; set; }
        layoutOrientation paperOrientation { get; set; }
    }

    [TypeIdentifier("b975f5f2-0e11-40c3-b312-fa11e4dbbe75", "eDocPort32.PdfPage")]
    public interface PdfPage
    {
        void ReadSettings();
        void WriteSettings();
        pdfCompatibility compatibility { get; set; }
        pdfAutoRotate autoRotate { get; set; }
        pdfOverprint overprint { get; set; }
        bool linearize { get; set; }
        bool asciiEncoding { get; set; }
        bool compressPages { get; set; }
        /// <summary>
        /// Color, gray-scale and black-and-white images each get a compression mode and a
        /// downsample method, each with its own enable flag, plus a resolution.
        /// </summary>
        pdfColorCompressionMode colorCompression { get; set; }
        bool enableColorCompression { get; set; }
        pdfColorDownsample colorDownsampleMethod { get; set; }
        bool enableDownsampleColor { get; set; }
        int colorResolution { get; set; }
        pdfColorCompressionMode grayScaleCompression { get; set; }
        bool enableGrayScaleCompression { get; set; }
        pdfColorDownsample grayScaleDownsampleMethod { get; set; }
        bool enableDownsampleGrayScale { get; set; }
        int grayScaleResolution { get; set; }
        /// <summary>
        /// Black-and-white images use their own compression enum, while gray scale shares the color
        /// one.
        /// </summary>
        pdfBwCompressionMode bwCompression { get; set; }
        bool enableBwCompression { get; set; }
        pdfColorDownsample bwDownsampleMethod { get; set; }
        bool enableDownsampleBw { get; set; }
        int bwResolution { get; set; }
        bool embedAllFonts { get; set; }
        bool subsetFonts { get; set; }
        int subsetFontsPercent { get; set; }
        pdfColorSpace colorSpace { get; set; }
        bool convertCmyk2Rgb { get; set; }
        bool preserveOverprintSettings { get; set; }
        bool preserveTransferFunctions { get; set; }
        bool preserveHalftoneInformation { get; set; }
    }
}
