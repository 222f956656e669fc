/*
 * Names four activation states: activated, trial, trial expired, license expired.
 */
namespace TinyServer.PO
{
    public enum ActivationState
    {
        Activated,
        Trial,
        TrialExpired,
        LicenseExpired
    }
}
