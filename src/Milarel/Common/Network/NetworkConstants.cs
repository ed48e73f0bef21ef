/*
 * Reads the application server and AssetBundle host names from environment variables once, at type
 * initialization, and uses an empty string when a variable is unset.
 */
namespace Milarel.Common.Network
{
    public class NetworkConstants
    {
        // アプリケーションサーバのホスト
        public static readonly string ApplicationServerHost = System.Environment.GetEnvironmentVariable("APPLICATION_SERVER_HOST") ?? string.Empty;

        // AssetBundle サーバのホスト
        public static readonly string AssetBundleHost = System.Environment.GetEnvironmentVariable("ASSETBUNDLE_HOST") ?? string.Empty;
    }
}
