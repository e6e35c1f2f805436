// Stand-in for the Android APK-expansion (OBB) downloader plug-in. It is only made on Android, which
// this machine is not. There is no expansion file here and no licensing server to authorise a
// download, so the download never starts and expansion files are always still needed.
public class OBBDownloader
{
    readonly string m_PublicLicenseKey;

    public OBBDownloader(string publicLicenseKey)
    {
        m_PublicLicenseKey = publicLicenseKey;
    }

    public void DownloadOBBsIfNeeded()
    {
    }

    public bool NeedsOBBDownload()
    {
        return true;
    }
}
