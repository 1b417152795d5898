namespace Mddso.Common.Models;

/// <summary>
/// Number of DLP hits per category of sensitive data.
/// </summary>
public class DlpCategoryCounts
{
    public int CreditCards { get; set; }

    public int SocialSecurityNumbers { get; set; }

    public int GovernmentIds { get; set; }

    public int Ipv4Addresses { get; set; }

    public int Cidr { get; set; }

    public int AdultContent { get; set; }

    public int PersonalIdentityDocuments { get; set; }

    public int SecretsInTextFiles { get; set; }

    public int CustomRegularExpressions { get; set; }
}
