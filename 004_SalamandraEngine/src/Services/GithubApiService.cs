using System.Threading.Tasks;
using Octokit;
using Salamandra.Engine.Domain;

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

        public async Task<ReleaseInfo> GetLatestReleaseName()
        {
            var releases = await GitHub.Repository.Release.GetLatest("valdevan", "SalamandraRadio").ConfigureAwait(false);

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
