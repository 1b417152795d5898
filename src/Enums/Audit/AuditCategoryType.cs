/*
 * Audit categories: implicit values 0 to 4, then Users at 6 and Notifications at 8, so 5 and 7 are
 * skipped. Other is fixed at 50,000.
 */
namespace Jalridex.Mddso.Api.Enums.Audit;

[Serializable]
public enum AuditCategoryType
{
    // Range: 0 - 49999 (Known enums)
    Processes,
    Remediations,
    ServiceUnits,
    Authentication,
    Settings,
    Users = 6,
    Notifications = 8,

    // Reserved
    Other = 50_000,
}
