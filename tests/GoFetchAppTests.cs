using System.Web.Script.Serialization;
using GoFetchApp;
using Xunit;

public class GoFetchAppTests
{
    [Fact]
    public void UpdateManifestReadsEveryKeyWithLargeSizeAndRawDate()
    {
        string json = "{\"product\":\"GoFetch\",\"version\":\"1.4.2\",\"platform\":\"win-x64\"," +
                      "\"publishedAt\":\"2026-11-30T08:15:00Z\",\"download\":\"https://example.invalid/GoFetch.zip\"," +
                      "\"sha256\":\"0f1e2d3c\",\"size\":5368709120}";
        UpdateManifest m = new JavaScriptSerializer().Deserialize<UpdateManifest>(json);
        Assert.Equal("GoFetch", m.product);
        Assert.Equal("1.4.2", m.version);
        Assert.Equal("win-x64", m.platform);
        Assert.Equal("2026-11-30T08:15:00Z", m.publishedAt);
        Assert.Equal("https://example.invalid/GoFetch.zip", m.download);
        Assert.Equal("0f1e2d3c", m.sha256);
        Assert.Equal(5368709120L, m.size);
    }

    [Fact]
    public void PendingJobStateSurvivesStoreAndRestore()
    {
        JavaScriptSerializer serializer = new JavaScriptSerializer();
        PendingJobState state = new PendingJobState
        {
            Link = "https://gofile.io/d/abc123",
            Destination = "/tmp/downloads",
            Extract = true,
            DeleteArchive = false,
            WaitingForPassword = true,
        };
        PendingJobState restored = serializer.Deserialize<PendingJobState>(serializer.Serialize(state));
        Assert.Equal(state.Link, restored.Link);
        Assert.Equal(state.Destination, restored.Destination);
        Assert.True(restored.Extract);
        Assert.False(restored.DeleteArchive);
        Assert.True(restored.WaitingForPassword);
    }

    [Fact]
    public void LicenseApiExceptionWithNullCodeReadsLicenseError()
    {
        LicenseApiException e = new LicenseApiException(null, "denied", 403);
        Assert.Equal("license_error", e.Code);
        Assert.Equal(403, e.StatusCode);
        Assert.Equal("denied", e.Message);
    }
}
