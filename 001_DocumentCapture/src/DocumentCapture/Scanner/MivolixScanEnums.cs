/*
 * Names the values of the scanner driver's scan settings (paper size, rotation, colour mode and
 * document source), each member's integer being its setting value.
 */
namespace DocumentCapture.Scanner
{
    /// <summary>
    /// Paper sizes of the scanner driver's settings (SizePresetIndex); landscape adds 100.
    /// </summary>
    public enum MivolixScanPaperSize
    {
        Auto = 0,
        A3 = 1,
        B4 = 2,
        A4 = 3,
        B5 = 4,
        A5 = 5,
        A6 = 6,
        A8 = 8,
        Ledger = 11,
        Legal = 12,
        Letter = 13,
        Japanese_Post_Card = 32,
        HWAuto = 90,
        UserDefined = 98,
        MaxSize = 99
    }

    /// <summary>
    /// Members take 0 upward in listed order, so Rot_Auto is 4; reordering members changes their
    /// integers.
    /// </summary>
    public enum MivolixScanRotate
    {
        Rot_0,
        Rot_90,
        Rot_180,
        Rot_270,
        Rot_Auto
    }

    public enum MivolixScanImageType
    {
        Auto,
        Color,
        Gray,
        BW
    }

    /// <summary>
    /// Implicit values too: Flatbed is 1 and ADF_Stiching 6.
    /// </summary>
    public enum MivolixScanDocumentSource
    {
        Auto,
        Flatbed,
        ADF_Single,
        ADF_Double,
        ADF_Single_Carrier_Sheet,
        ADF_Double_Carrier_Sheet,
        ADF_Stiching
    }
}
