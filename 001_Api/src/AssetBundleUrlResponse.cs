/// <summary>
/// Where to download an asset bundle, and its version for the cache.
/// </summary>
public class AssetBundleUrlResponse
{
    public string url;
    public uint version;
}
