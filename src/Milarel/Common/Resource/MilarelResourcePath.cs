namespace Milarel.Common.Resource
{
    public class MilarelResourcePath
    {
        public static string GetMsModelAssetbundleName (long modelId)
        {
			// Example: model 12 gives "ms_12".
			return string.Format ("ms_{0}", modelId);
        }

        /// <summary>
        /// MasterDataの ms_modelをもとに必要なResourceUriを取得する
        /// </summary>
        public static string GetMsModelResourceUri (long modelId)
		{
			return string.Format ("assetbundle://{0}/BattleUnit", GetMsModelAssetbundleName(modelId));
		}
    }
}
