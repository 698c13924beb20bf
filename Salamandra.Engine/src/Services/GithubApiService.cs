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
            // The client needs a product header to call the GitHub API.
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
            Release releases;
            try
            {
                releases = await GitHub.Repository.Release.GetLatest("valdevan", "SalamandraRadio").ConfigureAwait(false);
            }
            catch (NotFoundException)
            {
                // The API answers 404 when the repository has no release yet.
                releases = null;
            }

            if (releases == null)
            {
                return null;
            }

            ReleaseInfo releaseInfo = new ReleaseInfo
            {
                Name = releases.Name,
                Body = releases.Body
            };

            // The first asset is the download and the second the installer. A URL stays unset when
            // its asset is absent.
            if (releases.Assets.Count > 0)
            {
                releaseInfo.DownloadUrl = releases.Assets[0].BrowserDownloadUrl;
            }
            if (releases.Assets.Count > 1)
            {
                releaseInfo.DownloadInstallUrl = releases.Assets[1].BrowserDownloadUrl;
            }

            return releaseInfo;
        }
    }
}
