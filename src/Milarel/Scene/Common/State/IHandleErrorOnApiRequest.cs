using RenmeTra.Network.Api;

namespace Milarel.Scene.Common.State
{
    /// <summary>
    /// APIのレスポンスでエラーが返却された場合のハンドリング処理
    /// </summary>
    public interface IHandleErrorOnApiRequest
    {
        /// <summary>
        /// エラーを受信した場合の処理
        /// </summary>
        /// <param name="api"></param>
        void OnApiError(IApi api);
    }
}
