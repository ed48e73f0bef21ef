/*
 * Wraps a RenmeTra ScrollListView. It sets the view up with a cell prefab and cell size, passes it
 * data lists, and forwards its cell activation and deactivation as one event tagged Active or
 * Inactive. Initialize configures the inner view and subscribes to its events. It runs only once,
 * and the overloads that take parameters overwrite the serialized prefab and sizes before
 * delegating. AcceptCellData stores the list's count and hands the list, sometimes with a new cell
 * size, to the inner view. OnDestroy removes the handlers that Initialize attached.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using RenmeTra.UI.Components.ScrollListView;

namespace Milarel.Components.Common.ScrollListView
{
    public class RunScrollListView : MonoBehaviour
    {
        /// <summary>
        /// Cellが生成された時に呼ぶ時
        /// </summary>
        public enum ActiveOrInactive {
            Active,
            Inactive,
        }
        /// <summary>
        /// Carries whether the cell became active or inactive, the cell itself, and the data item
        /// bound to it.
        /// </summary>
        public event Action<ActiveOrInactive, ScrollListViewCell, object> OnActiveOrInactiveCellEvent;

        [SerializeField] ScrollListViewCell cellPrefab;
        [SerializeField] float cellWidth;
        [SerializeField] float cellHeight;
        [SerializeField] float cellInterval;
        [SerializeField] RenmeTra.UI.Components.ScrollListView.ScrollListView scrollListView;

        /// <summary>
        /// Guards Initialize. Once it is set, the parameter overloads still overwrite the fields,
        /// but the new values no longer reach the inner view.
        /// </summary>
        bool isInitialized;
        const string iTweenIdForMoveContent = "Milarel.Components.Common.MilarelScrollListView.MoveContent";

        /// <summary>
        /// スクロールアニメーション中か
        /// </summary>
        bool isMovingScroll;

        /// <summary>
        /// スクロール下限
        /// </summary>
        Vector2 beginMovePosition;
        /// <summary>
        /// スクロール上限
        /// </summary>
        Vector2 endMovePosition;

        /// <summary>
        /// Item count of the list passed to the latest AcceptCellData call.
        /// </summary>
        int cellDataCount;

        int targetCellIndexOnMoving = -1;
        int indexPerPage = -1;

        System.Action acceptedOnCompleteMoveCallback;

        // --------------------------------
        // public メソッド

        public List<ScrollListViewCell> CachedCells
        {
            get
            {
                return scrollListView.CachedCells;
            }
        }

        public Rect ContentRect
        {
            get
            {
                return scrollListView.ContentRect;
            }
        }

        public float CellHeight
        {
            get
            {
                return this.cellHeight;
            }
        }

        public float CellInterval
        {
            get
            {
                return this.cellInterval;
            }
        }

        void Awake ()
        {
        }

        /// <summary>
        /// スクロールビューの生成
        /// </summary>
        public void Initialize (ScrollListViewCell cellPrefab, float cellWidth, float cellHeight, float cellInterval, bool autoHideScrollbar = true)
        {
            this.cellPrefab = cellPrefab;
            this.cellWidth = cellWidth;
            this.cellHeight = cellHeight;
            this.cellInterval = cellInterval;

            Initialize (autoHideScrollbar);
        }

        /// <summary>
        /// スクロールビューの生成
        /// </summary>
        public void Initialize (ScrollListViewCell cellPrefab, bool autoHideScrollbar = true)
        {
            this.cellPrefab = cellPrefab;

            Initialize (autoHideScrollbar);
        }

        /// <summary>
        /// スクロールビューの生成
        /// </summary>
        public void Initialize (bool autoHideScrollbar = true)
        {
            if (this.isInitialized) {
                return;
            }

            this.isInitialized = true;

            // The inner view receives the prefab and sizes held at this moment, so the parameter
            // overloads assign their fields before delegating here.
            scrollListView.InitializeComponent (this.cellPrefab, this.cellWidth, this.cellHeight, this.cellInterval, autoHideScrollbar);
            scrollListView.OnScrollEvent += OnScroll;

            scrollListView.OnActiveCellEvent += OnActiveCell;
            scrollListView.OnInactiveCellEvent += OnInactiveCell;
        }

        /// <summary>
        /// スクロールビューのデータの受け渡し
        /// </summary>
        public void AcceptCellData<T> (List<T> cellDataList, float newCellHeight, float newCellInterval)
        {
            this.cellDataCount = cellDataList.Count;
            // Passes the stored width with the new height and interval; the local cellHeight and
            // cellInterval fields, and so CellHeight and CellInterval, keep their earlier values.
            scrollListView.AcceptCellDataAndCellSize (cellDataList, this.cellWidth, newCellHeight, newCellInterval);
        }

        public void AcceptCellData<T> (List<T> cellDataList, float newCellHeight)
        {
            this.cellDataCount = cellDataList.Count;
            // Keeps the interval the inner view already uses and changes only the height.
            scrollListView.AcceptCellDataAndCellSize (cellDataList, this.cellWidth, newCellHeight, scrollListView.CellInterval);
        }

        public void AcceptCellData<T> (List<T> cellDataList)
        {
            this.cellDataCount = cellDataList.Count;
            // The cell size stays as it is; only the data is replaced.
            scrollListView.AcceptCellData (cellDataList);
        }

        void OnActiveCell (ScrollListViewCell cell, object cellData)
        {
            // With no subscribers the notice is dropped; Active and Inactive travel through the
            // same event.
            if (this.OnActiveOrInactiveCellEvent != null) {
                this.OnActiveOrInactiveCellEvent (ActiveOrInactive.Active, cell, cellData);
            }
        }

        void OnInactiveCell (ScrollListViewCell cell, object cellData)
        {
            if (this.OnActiveOrInactiveCellEvent != null) {
                this.OnActiveOrInactiveCellEvent (ActiveOrInactive.Inactive, cell, cellData);
            }
        }

        void OnScroll (PointerEventData eventData)
        {
        }

        void OnDestroy ()
        {
            // Removes each handler that Initialize attached to the inner view.
            scrollListView.OnActiveCellEvent -= OnActiveCell;
            scrollListView.OnInactiveCellEvent -= OnInactiveCell;

            scrollListView.OnScrollEvent -= OnScroll;
        }
    }
}
