using System.Diagnostics.CodeAnalysis;

using jalridex.mdss.core.infrastructure;

namespace Jalridex.Mddso.Api.Dtos.Settings;

/// <summary>
/// Smtp Configuration.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
[Serializable]
public class SmtpDto
{
    /// <summary>
    /// Host.
    /// </summary>
    public string Host { get; set; }

    /// <summary>
    /// BaseUrl.
    /// </summary>
    public string BaseUrl { get; set; }

    /// <summary>
    /// Port.
    /// </summary>
    public int Port { get; set; }
    
    /// <summary>
    /// SenderAddress.
    /// </summary>
    public string SenderAddress { get; set; }
    
    /// <summary>
    /// SenderName.
    /// </summary>
    public string SenderName { get; set; }
    
    /// <summary>
    /// Domain.
    /// </summary>
    public string Domain { get; set; }
    
    /// <summary>
    /// Username.
    /// </summary>
    public string Username { get; set; }
    
    /// <summary>
    /// Password.
    /// </summary>
    public string Password { get; set; }
    
    /// <summary>
    /// SecureSocketOption.
    /// </summary>
    public SecureSocketOption SecureSocketOption { get; set; }
    
    /// <summary>
    /// IgnoreCertWarnings.
    /// </summary>
    public bool IgnoreCertWarnings { get; set; }
    
    /// <summary>
    /// IsEnabled.
    /// </summary>
    public bool IsEnabled { get; set; }
}
