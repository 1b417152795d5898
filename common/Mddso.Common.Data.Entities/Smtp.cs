// Minimal placeholder written by helper `core` so that its events compile; the owning helper writes the real type.
namespace Mddso.Common.Data.Entities;

/// <summary>
/// SMTP settings of the notification service.
/// </summary>
public class Smtp
{
}
