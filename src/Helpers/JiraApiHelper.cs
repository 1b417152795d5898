/*
 * Checks Jira connection settings by calling the Jira REST project list with basic authentication,
 * and looks for stored connections that clash by name or by configuration. IsJiraConnectionValid
 * relies on GetProjects returning null on any failure, so a failed call and an empty project list
 * both count as invalid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories;
using Jalridex.Mddso.Api.Models;

namespace Jalridex.Mddso.Api.Helpers
{
    public class JiraApiHelper : IJiraApiHelper
    {
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly IJiraRepository _jiraRepository;
        
        private static readonly JsonSerializerOptions LocalJsonSerializerOption = new()
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        };

        public JiraApiHelper(IHttpClientFactory httpClientFactory, IJiraRepository jiraRepository)
        {
            _httpClientFactory = httpClientFactory;
            _jiraRepository = jiraRepository;
        }

        public async Task<bool> IsJiraConnectionValid(Jira jira, CancellationToken cancellationToken)
        {
            var projects = await GetProjects(jira.BaseAddress, jira.Username, jira.ApiKey, cancellationToken);
            return projects != null && projects.Count != 0;
        }

        /// <summary>
        /// The path is appended directly to baseAddress, so the base address must end with a slash;
        /// for example a base ending in "/jira/" yields "/jira/rest/api/3/project". The Basic
        /// credential is the UTF-8 "username:apiKey" string in Base64.
        /// </summary>
        public async Task<List<JiraProject>> GetProjects(
            string baseAddress,
            string username,
            string apiKey,
            CancellationToken cancellationToken)
        {
            try
            {
                string restUrl = baseAddress + "rest/api/3/project";

                using var client = _httpClientFactory.CreateClient();

                string base64Credentials = Convert.ToBase64String(
                    Encoding.UTF8.GetBytes($"{username}:{apiKey}"));

                using var request = new HttpRequestMessage(
                    HttpMethod.Get,
                    restUrl);

                request.Headers.Authorization = 
                    new AuthenticationHeaderValue("Basic", base64Credentials);

                using var response =
                    await client.SendAsync(request, cancellationToken);

                // A non-success status throws here and, like network, cancellation or JSON errors,
                // is swallowed by the catch below, which returns null.
                response.EnsureSuccessStatusCode();

                string content =
                    await response.Content.ReadAsStringAsync(cancellationToken);

                return JsonSerializer.Deserialize<List<JiraProject>>(
                    content,
                    LocalJsonSerializerOption);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns an error message for the first clash found, or null when none is found; both
        /// checks skip the record with the same Id, so re-saving an existing connection does not
        /// conflict with itself.
        /// </summary>
        public async Task<string> CheckExistingJiraConnection(Jira jira, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var jiraWithSameName = await _jiraRepository.GetByName(jira.Name, cancellationToken);
            if (jiraWithSameName is not null && jiraWithSameName.Id != jira.Id)
            {
                return "Jira connection with this name already exists.";
            }

            var allJiraConnections = await _jiraRepository.GetAll(cancellationToken);
            // Configuration equality is whatever Jira.Equals defines; every stored connection is
            // loaded and compared in memory.
            var matchingJira = allJiraConnections.FirstOrDefault(connection =>
                connection.Id != jira.Id
                && connection.Equals(jira));

            return matchingJira is not null ? "Jira connection with this configuration already exists." : null;
        }
    }
}
