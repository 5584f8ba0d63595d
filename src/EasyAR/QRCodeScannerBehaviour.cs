/*
 * Concrete QR code scanner component with no behaviour beyond QRCodeScannerBaseBehaviour.
 */
namespace EasyAR
{
    public class QRCodeScannerBehaviour : QRCodeScannerBaseBehaviour
    {
    }
}
