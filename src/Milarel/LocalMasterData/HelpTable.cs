/*
 * Help master data: a serialized list of rows, each with an id, resource name, title, description
 * and sort number, stored as a ScriptableObject asset. The static finders go through GetTable,
 * which on first use fetches the table from MasterDataLoader, throws SecurityException if Valid
 * returns false, runs Restore to initialize every row, and caches it in a static field. Later
 * calls reuse that cached table, so rows are loaded and initialized once per run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using UnityEngine;
using Milarel.LocalMasterData;

namespace Milarel.LocalMasterData
{
    public class HelpTable : MasterDataTable
    {
        /// <summary>
        /// データ格納用のクラス
        /// ScriptableObjectとしてMasterDataBaseを継承し、インタフェースで必須実装メソッドの実装も必要
        /// </summary>
        [Serializable]
        public class Data : MasterDataBase
        {
            [SerializeField]
            private int helpId;

            [SerializeField]
            private string resourceName = string.Empty;

            [SerializeField]
            private string title = string.Empty;

            [SerializeField]
            private string description = string.Empty;

            [SerializeField]
            private int sortNum;
            /// <summary>
            /// Not serialized, so it starts false each time the asset is loaded.
            /// </summary>
            [NonSerialized]
			private bool isInitialized;


			public int HelpId => helpId;

			public string ResourceName => resourceName;

			public string Title => title;

			public string Description => description;

			public int SortNum => sortNum;

			public override void Initialize()
			{
				// The guard makes repeated Restore calls harmless to a row already set up.
				if (isInitialized == true)
				{
					return;
				}

			    isInitialized = true;
			}
        }
        
        #region Member

		[NonSerialized]
		private string hash = string.Empty;

		[SerializeField]
		protected List<Data> dataList = new List<Data>();

        #endregion

        #region Public Methods

        public virtual string GetMasterTableName()
        {
            return "help";
        }

        public override bool Valid()
        {
            return true;
        }

        /// <summary>
        /// MD5 hex string of this table's serialized JSON, computed by MasterDataTable.GetDataHash.
        /// </summary>
        private string GetHash()
        {
            return GetDataHash(this);
        }

        public override void Restore()
        {
			for (int i = 0; i < AllData.Count; i++)
			{
				AllData[i].Initialize();
			}
        }

        #endregion

		#region Public Properties

		public List<Data> AllData => dataList;

        #endregion

        #region Public Functions

        public void AddData(Data item)
        {
            dataList.Add(item);
        }

        #endregion    

        #region Static Access

		/// <summary>
		/// Cache for this class only; static fields are not shared with other table classes.
		/// </summary>
		private static MasterDataTable table;


		/// <summary>
		/// it returns all rows of HelpTable
		/// </summary>
		/// <returns></returns>
		public static List<Data> FindAll()
		{
			// ToList returns a new list, so callers may reorder or change it without touching the
			// cached list; the row objects are shared.
			return GetTable<HelpTable>().AllData.ToList();
		}

		public static List<Data> FindAllHelpDatas()
		{
			// OrderBy is stable, so rows with equal SortNum keep their list order; e.g. sort
			// numbers 3, 1, 1 come back as 1, 1, 3 with the two 1s in stored order.
			var query = from target in GetTable<HelpTable>().AllData
				orderby target.SortNum
				select target;

			return query.ToList();
		}


		public static T GetTable<T>()
			where T : MasterDataTable
		{
			if (table == null)
			{
				table = MasterDataLoader.GetInstance().GetMasterData<T>();
				if (!table.Valid())
				{
                    throw new SecurityException($"Invalid Master Data. {typeof(T)}");
                }
				// Runs once per cached load, after validation, so every row is initialized before
				// any finder reads it.
				table.Restore();
            }
			return (T)table;
		}
		#endregion
    }
}
