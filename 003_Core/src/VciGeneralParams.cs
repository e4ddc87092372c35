/*
 * Addressing modes numbered 1 and 2, so the default value 0 matches neither.
 */
namespace VehicleDiagnostics
{
    public enum DiagnosticAddressing
    {
        Physical = 1,
        Functional = 2
    }
}
