/*
 * Lists license states; Expired is fixed at 3, leaving 2 unassigned.
 */
namespace MelveVo.Plugin.Misc.HistoryofChanges
{
    public enum LicenseStatus
    {
        Unregistered,
        Registered,
        Expired = 3,
        BadProof,
        BadSerialNumber,
        Development,
        ContactToSupport,
        TrialExpired
    }
}
