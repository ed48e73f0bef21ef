/*
 * Run stage master data: rows with a stage id, resource name, course name, course group number and
 * time limit, plus static queries over them. Every query goes through GetTable, which loads the
 * table once through MasterDataLoader, throws SecurityException if Valid fails, runs Restore to
 * initialize every row, and caches the result in a static field. The queries select stages by
 * course group and step through a group in ascending stage id order. The course query wraps to the
 * group's first stage, while the marathon query returns null past the group's last one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using UnityEngine;
using Milarel.LocalMasterData;
using Milarel.Common;

namespace Milarel.LocalMasterData
{
    public class RunStageTable : MasterDataTable
    {
        /// <summary>
        /// データ格納用のクラス
        /// ScriptableObjectとしてMasterDataBaseを継承し、インタフェースで必須実装メソッドの実装も必要
        /// </summary>
        [Serializable]
        public class Data : MasterDataBase
        {
            [SerializeField]
            private int runStageId;

            [SerializeField]
            private string resourceName = string.Empty;

            [SerializeField]
            private string courseName = string.Empty;

            [SerializeField]
            private int courseGroup;

            [SerializeField]
            private float timeLimit;
            /// <summary>
            /// Not serialized, so it starts false each time the asset is loaded; Initialize uses it
            /// to run once per row.
            /// </summary>
            [NonSerialized]
			private bool isInitialized;


			public int RunStageId => runStageId;

			public string ResourceName => resourceName;

			public string CourseName => courseName;

			public int CourseGroup => courseGroup;

			public float TimeLimit => timeLimit;

			public override void Initialize()
			{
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
            return "run_stage";
        }

        public override bool Valid()
        {
            return true;
        }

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
		/// Cache for this class only; static fields are not shared with HelpTable.
		/// </summary>
		private static MasterDataTable table;


		/// <summary>
		/// it returns all rows of RunStageTable
		/// </summary>
		/// <returns></returns>
		public static List<Data> FindAll()
		{
			// ToList returns a new list, so callers can change it without touching the cached rows
			// list.
			return GetTable<RunStageTable>().AllData.ToList();
		}

		/// <summary>
		/// Compares the enum's integer value with the stored group number; results keep list order
		/// and are not sorted.
		/// </summary>
		public static List<Data> FindCourseList(MilarelGameFacilitator.PlayModeSettings.CourseGroups courseGroup)
		{
			var query = from target in GetTable<RunStageTable>().AllData
				where target.CourseGroup == (int)courseGroup
				select target;

			return query.ToList();
		}

		/// <summary>
		/// Returns the stage in the same course group with the smallest id above currentStageId,
		/// wrapping to the group's lowest id after the last; e.g. group ids 3, 5, 9 starting from 9
		/// gives 3. Throws KeyNotFoundException for an unknown id.
		/// </summary>
		public static Data FindNextCourse(int currentStageId)
		{
			var currentStage = GetTable<RunStageTable>().AllData.FirstOrDefault(c => c.RunStageId == currentStageId);
			if (currentStage == null)
			{
				throw new KeyNotFoundException($"not found stage id {currentStageId}");
			}
			
			var query = from target in GetTable<RunStageTable>().AllData
				where target.RunStageId > currentStageId && target.CourseGroup == currentStage.CourseGroup
				orderby target.RunStageId
				select target;
			var result = query.FirstOrDefault();
			// No higher id in the group, so wrap to its first stage; a group holding only the
			// current stage returns that same stage.
			if (result == null)
			{
				var nextQuery = from target in GetTable<RunStageTable>().AllData
					where target.CourseGroup == currentStage.CourseGroup
					orderby target.RunStageId
					select target;
				result = nextQuery.FirstOrDefault();
			}

			return result;
		}

		/// <summary>
		/// Lowest-id stage of the TenSeconds course group, or null if that group has no rows.
		/// </summary>
		public static Data FindFirstMarathonStage()
		{
			var query = from target in GetTable<RunStageTable>().AllData
				where target.CourseGroup == (int)MilarelGameFacilitator.PlayModeSettings.CourseGroups.TenSeconds
				orderby target.RunStageId
				select target;

			return query.FirstOrDefault();
		}
		
		
		/// <summary>
		/// Highest-id TenSeconds stage, found by sorting in descending order; null if there is
		/// none.
		/// </summary>
		public static Data FindFinishMarathonStage()
		{
			var query = from target in GetTable<RunStageTable>().AllData
				where target.CourseGroup == (int)MilarelGameFacilitator.PlayModeSettings.CourseGroups.TenSeconds
				orderby target.RunStageId descending 
				select target;

			return query.FirstOrDefault();
		}
		/// <summary>
		/// Same step as FindNextCourse but with no wrap: after the group's last stage it returns
		/// null; e.g. group ids 3, 5, 9 starting from 9 gives null. The group searched is the
		/// current stage's own group.
		/// </summary>
		public static Data FindNextMarathonStage(int currentStageId)
		{
			var currentStage = GetTable<RunStageTable>().AllData.FirstOrDefault(c => c.RunStageId == currentStageId);
			if (currentStage == null)
			{
				throw new KeyNotFoundException($"not found stage id {currentStageId}");
			}
			
			var query = from target in GetTable<RunStageTable>().AllData
				where target.RunStageId > currentStageId && target.CourseGroup == currentStage.CourseGroup
				orderby target.RunStageId
				select target;
			return query.FirstOrDefault();
		}

		public static T GetTable<T>()
			where T : MasterDataTable
		{
			// A null cache means first use; load, check and restore happen only then.
			if (table == null)
			{
				table = MasterDataLoader.GetInstance().GetMasterData<T>();
				if (!table.Valid())
				{
                    throw new SecurityException($"Invalid Master Data. {typeof(T)}");
                }
				table.Restore();
            }
			return (T)table;
		}

		#endregion
    }
}
