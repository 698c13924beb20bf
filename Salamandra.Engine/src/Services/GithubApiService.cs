/*
 * Asks the GitHub API through Octokit for the latest release of a fixed repository and turns it
 * into a ReleaseInfo. The result is null when there is no release. The settings constructor can
 * point the client at another API address.
 */
using System.Threading.Tasks;
using Octokit;
using Salamandra.Engine.Domain;
using Salamandra.Engine.Domain.Settings;

namespace Salamandra.Engine.Services
{
    public class GithubApiService
    {
        private GitHubClient GitHub { get; set; }

        public GithubApiService()
        {
            // Octokit sends this product name with each request; the client uses the default API
            // address.
            GitHub = new GitHubClient(new ProductHeaderValue("valdevan-salamandra-radio"));
        }

        /// <summary>
        /// Without an API address in the settings the client keeps GitHub's own address.
        /// </summary>
        public GithubApiService(UpdateCheckSettings updateCheckSettings) : this()
        {
            if (!string.IsNullOrWhiteSpace(updateCheckSettings?.ApiAddress))
                GitHub = new GitHubClient(new ProductHeaderValue("valdevan-salamandra-radio"), new Uri(updateCheckSettings.ApiAddress));
        }

        public async Task<ReleaseInfo> GetLatestReleaseName()
        {
            Release release;
            try
            {
                // A release that exists but carries null fields passes those nulls on into
                // ReleaseInfo.
                release = await GitHub.Repository.Release.GetLatest("valdevan", "SalamandraRadio").ConfigureAwait(false);
            }
            catch (NotFoundException)
            {
                // The API answers 404 when the repository has no release yet.
                release = null;
            }

            if (release == null)
            {
                return null;
            }

            ReleaseInfo releaseInfo = new ReleaseInfo
            {
                Name = release.Name,
                Body = release.Body
            };

            // The first asset becomes the plain download link and the second the installer link,
            // in the order the API lists them. Further assets are ignored, and missing ones leave
            // their link unset.
            if (release.Assets.Count > 0)
            {
                releaseInfo.DownloadUrl = release.Assets[0].BrowserDownloadUrl;
            }
            if (release.Assets.Count > 1)
            {
                releaseInfo.DownloadInstallUrl = release.Assets[1].BrowserDownloadUrl;
            }

            return releaseInfo;
        }
    }
}
