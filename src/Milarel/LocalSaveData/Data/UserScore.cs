/*
 * Saved player scores: a list of per-stage records, plus single records for marathon and stopwatch
 * play, persisted through the SaveData base. FindScore returns the stored record for a stage, or a
 * fresh zeroed one when none exists, without adding it to the list. UpdateScore replaces the
 * stored record with the same stage id, or appends a new one, creating the list if needed. A
 * caller reads with FindScore, edits or builds a record, then calls UpdateScore and Save to write
 * it out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Milarel.LocalSaveData.Data
{
    /// <summary>
    /// ユーザ情報
    /// </summary>
    public class UserScore : SaveData
    {
        /// <summary>
        /// FindScore and UpdateScore both handle this list being null.
        /// </summary>
        [SerializeField]
        private List<ScoresData> scores;

        [SerializeField]
        private MarathonScoreData marathonScore;

        [SerializeField]
        private StopWatchScoreData stopWatchScore;

        public List<ScoresData> Scores
        {
            get => scores;
            set => scores = value;
        }

        public MarathonScoreData MarathonScore
        {
            get => marathonScore;
            set => marathonScore = value;
        }
        public StopWatchScoreData StopWatchScore
        {
            get => stopWatchScore;
            set => stopWatchScore = value;
        }

        /// <summary>
        /// Does nothing after loading.
        /// </summary>
        protected override void OnLoaded()
        {
            
        }

        public override void Save()
        {
            Save(this);
        }

        /// <summary>
        /// A found record is the stored instance, so changing it changes the list directly; a blank
        /// record stays detached until passed to UpdateScore.
        /// </summary>
        public ScoresData FindScore(int stageId)
        {
            if (Scores == null)
            {
                return BlankScore(stageId);
            }

            var score = Scores.FirstOrDefault(score => score.StageId == stageId);
            if (score != null)
            {
                return score;
            }

            return BlankScore(stageId);
        }

        /// <summary>
        /// Matches on StageId only and swaps in the given object instead of merging fields; e.g. a
        /// stored stage 4 with best time 12.5, replaced by a record with best time 0, ends with 0.
        /// </summary>
        public void UpdateScore(ScoresData scoreData)
        {
            if (Scores == null)
            {
                Scores = new List<ScoresData>();
            }

            var score = Scores.FirstOrDefault(score => score.StageId == scoreData.StageId);
            if (score != null)
            {
                // IndexOf finds the first element equal by reference, which is the same one
                // FirstOrDefault returned.
                var index = Scores.IndexOf(score);
                Scores[index] = scoreData;
            }
            else
            {
                Scores.Add(scoreData);
            }
        }

        /// <summary>
        /// Every field except the stage id starts at its zero or false value.
        /// </summary>
        private ScoresData BlankScore(int stageId)
        {
            return new ScoresData()
            {
                ClearedInTrial = false,
                ClearedInTraining = false,
                StageId = stageId,
                DeadCountInTraining = 0,
                DeadCountInTrial = 0,
                BestTimeInTrial = 0,
                BestTimeInTraining = 0
            };
        }
        
        /// <summary>
        /// Per-stage record with separate best time, death count and clear flag for trial and
        /// training play.
        /// </summary>
        [Serializable]
        public class ScoresData
        {
            [SerializeField]
            private int stageId;

            [SerializeField]
            private float bestTimeInTrial;

            [SerializeField]
            private float bestTimeInTraining;

            [SerializeField]
            private int deadCountInTrial;

            [SerializeField]
            private int deadCountInTraining;

            [SerializeField]
            private bool clearedInTrial;

            [SerializeField]
            private bool clearedInTraining;

            public int StageId
            {
                get => stageId;
                set => stageId = value;
            }

            public float BestTimeInTrial
            {
                get => bestTimeInTrial;
                set => bestTimeInTrial = value;
            }

            public float BestTimeInTraining
            {
                get => bestTimeInTraining;
                set => bestTimeInTraining = value;
            }

            public int DeadCountInTrial
            {
                get => deadCountInTrial;
                set => deadCountInTrial = value;
            }

            public int DeadCountInTraining
            {
                get => deadCountInTraining;
                set => deadCountInTraining = value;
            }

            public bool ClearedInTrial
            {
                get => clearedInTrial;
                set => clearedInTrial = value;
            }

            public bool ClearedInTraining
            {
                get => clearedInTraining;
                set => clearedInTraining = value;
            }

            public void OnLoaded()
            {
            }
        }
        
        /// <summary>
        /// Single record for marathon play, not kept per stage.
        /// </summary>
        [Serializable]
        public class MarathonScoreData
        {
            [SerializeField]
            private float bestTime;

            [SerializeField]
            private int deadCount;

            [SerializeField]
            private bool cleared;

            public float BestTime
            {
                get => bestTime;
                set => bestTime = value;
            }

            public int DeadCount
            {
                get => deadCount;
                set => deadCount = value;
            }

            public bool Cleared
            {
                get => cleared;
                set => cleared = value;
            }

            public void OnLoaded()
            {
            }
        }
        
        /// <summary>
        /// Single stopwatch record with a best time and a flag for whether it has been played.
        /// </summary>
        [Serializable]
        public class StopWatchScoreData
        {
            [SerializeField]
            private float bestTime;

            [SerializeField]
            private bool played;

            public float BestTime
            {
                get => bestTime;
                set => bestTime = value;
            }

            public bool Played
            {
                get => played;
                set => played = value;
            }

            public void OnLoaded()
            {
            }
        }
    }
}
