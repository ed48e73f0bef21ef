/*
 * ScriptableObject base for master data tables. It gives subclasses a validity check and a restore
 * hook, both doing nothing by default, plus an MD5 hash of the table's serialized content that
 * changes whenever its data changes.
 */
using System.Linq;
using System.Text;
using UnityEngine;

namespace Milarel.LocalMasterData
{
    public class MasterDataTable : ScriptableObject
    {
        /// <summary>
        /// jsonデータからhash生成
        /// </summary>
        /// <param name="dataBase"></param>
        /// <returns></returns>
        protected string GetDataHash<T>(T dataBase) where T : MasterDataTable
        {
            // JsonUtility writes the object's serialized fields, so any change to serialized rows
            // changes the hash.
            var json = JsonUtility.ToJson(dataBase);
            var bytes = Encoding.UTF8.GetBytes(json);
            var md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            var hash = md5.ComputeHash(bytes);
            var sb = new StringBuilder();
            // Each of the 16 MD5 bytes becomes two lowercase hex digits, giving a 32-character
            // string; e.g. byte 10 becomes 0a.
            foreach (var b in hash)
            {
                sb.Append(b.ToString("x2"));
            }

            return sb.ToString();
        }
        
        /// <summary>
        /// MasterTable有効性チェック
        /// </summary>
        /// <returns></returns>
        public virtual bool Valid()
        {
            return true;
        }

        /// <summary>
        /// テーブル情報を復元する
        /// </summary>
        /// <returns></returns>
        public virtual void Restore()
        {
            
        }
    }
}
