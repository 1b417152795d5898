using Mddso.Common.Data.Entities;
using Jalridex.Mddso.Api.Models;

namespace Jalridex.Mddso.Api.Helpers;


/// <summary>
/// Interface for Jira API helper operations.
/// </summary>
public interface IJiraApiHelper
{
    /// <summary>
    /// Request token from Jira credentials and return if valid or not.
    /// </summary>
    public Task<bool> IsJiraConnectionValid(Jira jira, CancellationToken cancellationToken);
    
    /// <summary>
    /// Retrieve available projects from Jira instance.
    /// </summary>
    public Task<List<JiraProject>> GetProjects(string baseAddress, string username, string apiKey, CancellationToken cancellationToken);
    
    /// <summary>
    /// Determines whether a Jira connection exists by comparing existing connections with the provided connection.
    /// </summary>
    /// <param name="jira">The Jira connection to compare against existing records.</param>
    /// <param name="cancellationToken">Cancellation token to cancel the retrieval operation.</param>
    /// <returns>A string describing which field(s) match an existing connection.</returns>
    public Task<string> CheckExistingJiraConnection(Jira jira, CancellationToken cancellationToken);
}
