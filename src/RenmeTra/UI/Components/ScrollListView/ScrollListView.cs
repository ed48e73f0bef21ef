/*
 * Turns a vertical ScrollRect into a recycling list. AcceptCellData lays out one rect per data
 * item down the content, groups the rects 100 to a block and sizes the content. A pool of views
 * made from one prefab is then moved onto whichever rects overlap the viewport. Each scroll value
 * change, and one LateUpdate after new data, refreshes the viewport corners, tops up the pool,
 * releases views whose rects left the viewport and binds free views to rects that entered it,
 * raising an event for each. Every refresh returns early until InitializeComponent has run.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RenmeTra.UI.Components.ScrollListView {
    /// <summary>
    /// ScrollRectに追加すると無限スクロールのリストビューが作れる
    /// </summary>
    public class ScrollListView : ScrollRect {
        /// <summary>
        /// Items per CellBlock. Blocks outside the viewport are skipped whole, so activation tests
        /// only the cells of visible blocks; item 250 falls in block floor(250/100) = 2.
        /// </summary>
        private const int cellCountPerBlock = 100;
        /// <summary>
        /// Extra views added to the pool beyond the count that fits the scroll rect's height.
        /// </summary>
        private const int cacheCellCount = 3;
        /// <summary>
        /// Vertical gap below each cell, counted both in layout and in the viewport test.
        /// </summary>
        [SerializeField] private float cellInterval;
        [SerializeField] private ScrollListViewCell listViewCellPrefab;
        
        /// <summary>
        /// The serialized sizes and prefab are what the parameterless InitializeComponent uses.
        /// </summary>
        [SerializeField] private float cellWidth;
        [SerializeField] private float cellHeight;
        
        /// <summary>
        /// The ScrollRect's own RectTransform, fetched in InitializeComponent; its height sizes the
        /// pool.
        /// </summary>
        private RectTransform infinitVerticalScrollRectTransform;
        //Rectの4点を格納する
        private readonly Vector3[] viewportWorldCorners = new Vector3[4];
        /// <summary>
        /// Blocks in item order; an item's block index is its index divided by cellCountPerBlock.
        /// </summary>
        private readonly List<CellBlock> cellBlocks = new List<CellBlock>();
        /// <summary>
        /// Items currently holding a view; this is the only list scanned when releasing views.
        /// </summary>
        private readonly List<CellData> activeCellDatas = new List<CellData>();
        /// <summary>
        /// Views parented to content; a view is free while IsActiveCell is false. The code here
        /// only ever adds to this list.
        /// </summary>
        private readonly List<ScrollListViewCell> cachedCells = new List<ScrollListViewCell>();
        private bool isInitialized;
        /// <summary>
        /// Cleared by AcceptCellDataAndCellSize so the next refresh can grow the pool for a new
        /// cell size.
        /// </summary>
        private bool isCreateCacheCell;
        /// <summary>
        /// Set by AcceptCellData so LateUpdate runs one refresh without waiting for a scroll.
        /// </summary>
        private bool isAcceptedDataForInitialize;
        private bool isAutoHideScrollbar;
        /// <summary>
        /// Parent of the viewport, stretched to its own parent, so its sizeDelta acts as an inset
        /// that makes room for the scrollbar.
        /// </summary>
        private RectTransform viewportParent;
        
        public float CellHeight => cellHeight;
        public float CellInterval => cellInterval;
        public Rect ContentRect => content.rect;

        public List<ScrollListViewCell> CachedCells => cachedCells;

        /// <summary>
        /// When this has a subscriber, wheel input goes to it and the content does not move.
        /// </summary>
        public event Action<PointerEventData> OnScrollEvent;
        public event Action<ScrollListViewCell, object> OnActiveCellEvent;
        /// <summary>
        /// Raised before the item releases its view, so the handler still receives the view.
        /// </summary>
        public event Action<ScrollListViewCell, object> OnInactiveCellEvent;
        
        /// <summary>
        /// When false, pointer drags are ignored, but wheel and programmatic scrolling still work.
        /// </summary>
        public bool CanScrollOnDrag = true;

        /// <summary>
        /// ビューポートから出ないだけの数のセルを作る
        /// </summary>
        private void CreateCacheCell() {
            if (isCreateCacheCell) {
                return;
            }

            // Views needed to fill the height: with height 500, cellHeight 100 and interval 10
            // this is ceil(500/110) = 5, plus 3, giving 8.
            var cachedCellCountInRect =
                (int) Math.Ceiling(infinitVerticalScrollRectTransform.rect.height / (cellHeight + cellInterval)) + cacheCellCount;
            // Viewport Rect might be zero... there may be a delay between Initialize and InstantiateData calls.
            if (infinitVerticalScrollRectTransform.rect.height <= 0f) {
                // Fallback pool size while the height is not laid out yet.
                cachedCellCountInRect = 10;
            }
            
            // Only the cells missing from the pool are made, so a smaller cell size enlarges it.
            for (int i = cachedCells.Count; i < cachedCellCountInRect; i++) {
                var cell = Instantiate(listViewCellPrefab);
                cell.name = $"{listViewCellPrefab.name}_{i}";
                cell.gameObject.SetActive(true);
                cell.Hide();
                cell.transform.SetParent(content, false);
                cell.IsActiveCell = false;
                cachedCells.Add(cell);
            }
            // Later calls do nothing until AcceptCellDataAndCellSize clears the flag.
            isCreateCacheCell = true;
        }

        private void OnValueChanged(Vector2 vector) {
            CangeCellStateToActiveOrInActive();
        }

        private void CalculateRange() {
            if (!isInitialized) {
                return;
            }
            
            // Corners come back as bottom-left, top-left, top-right, bottom-right;
            // IsRectInViewport reads the first two for the viewport's bottom and top y.
            viewRect.GetWorldCorners(viewportWorldCorners);
        }

        private void CangeCellStateToActiveOrInActive() {
            if (!isInitialized) {
                return;
            }

            CalculateRange();
            CreateCacheCell();
            // Release runs before activation, so views freed in this pass can be given to cells
            // that entered in the same pass.
            InactiveOutOfRangeActiveCell();
            ActiveInRangeCell();
        }
        
        /// <summary>
        /// Returns the first pooled view not bound to an item, or null when all are in use.
        /// </summary>
        private ScrollListViewCell GetFromCache() => cachedCells.FirstOrDefault(cell => !cell.IsActiveCell);

        private void ActiveInRangeCell() {
            foreach (var block in cellBlocks.Where(b => IsRectInViewport(b.CellBlockRect))) {
                // Each cell's rect is stretched by cellInterval so the gap below it counts as part
                // of it; InactiveOutOfRangeActiveCell uses the same stretched rect, so both tests
                // agree.
                foreach (var activeCellData in block.Cells.Where(a => !a.IsActive && IsRectInViewport(new Rect(a.CellRect.x, a.CellRect.y, a.CellRect.width, a.CellRect.height + cellInterval)))) {
                    var cachedCell = GetFromCache();
                    // With the pool exhausted the cell stays unbound and is retried on the next
                    // refresh.
                    if (cachedCell != null) {
                        // The cell's x and y become the view's anchored position, for example 0,
                        // -110, -220 for height 100 and interval 10.
                        cachedCell.RectTransform.anchoredPosition = new Vector2(activeCellData.CellRect.x, activeCellData.CellRect.y);
                        activeCellData.Active(cachedCell);
                        activeCellDatas.Add(activeCellData);
                        OnActiveCellEvent?.Invoke(activeCellData.Cell, activeCellData.Data);
                    }
                }
            }
        }

        private void InactiveOutOfRangeActiveCell() {
            // Walks backwards so removing the current entry does not shift entries that are still
            // to be checked.
            for (var i = activeCellDatas.Count - 1; i >= 0; i--) {
                if (IsRectInViewport(new Rect(activeCellDatas[i].CellRect.x, activeCellDatas[i].CellRect.y, activeCellDatas[i].CellRect.width, activeCellDatas[i].CellRect.height + cellInterval))) {
                    continue;
                }
                // Raised before InActive, because InActive nulls Cell.
                OnInactiveCellEvent?.Invoke(activeCellDatas[i].Cell, activeCellDatas[i].Data);
                activeCellDatas[i].InActive();
                activeCellDatas.Remove(activeCellDatas[i]);
            }
        }

        /// <summary>
        /// Treats targetRect.y as the rect's top edge, measured from the content's world position
        /// and scaled by the content's lossyScale.y.
        /// </summary>
        private bool IsRectInViewport(Rect targetRect) {
            // A rect is out when its top lies below the viewport's bottom edge.
            if (content.transform.position.y + targetRect.y * content.lossyScale.y < viewportWorldCorners[0].y) {
                return false;
            }

            // A rect is also out when its bottom (top minus height) lies above the viewport's top
            // edge; touching either edge counts as inside.
            if (content.transform.position.y + targetRect.y * content.lossyScale.y - targetRect.height * content.lossyScale.y > viewportWorldCorners[1].y) {
                return false;
            }

            return true;
        }

        protected override void OnDestroy() {
            // Unbinds data from views and empties the block lists before the scroll listeners are
            // removed.
            DisposeAcceptedCellDatas();
            onValueChanged.RemoveAllListeners();
            base.OnDestroy();
        }

        private void AcceptCellPrefab(ScrollListViewCell perfab, float cellPrefabWidth, float cellPrefabHeight, float cellPrefabInterval) {
            cellWidth = cellPrefabWidth;
            cellHeight = cellPrefabHeight;
            cellInterval = cellPrefabInterval;
            listViewCellPrefab = perfab;
        }

        public void InitializeComponent(bool autoHideScrollbar = true) {
            InitializeComponent(listViewCellPrefab, cellWidth, cellHeight, cellInterval, autoHideScrollbar);
        }

        /// <summary>
        /// Runs only once; later calls return at once, so sizes can change afterwards only through
        /// AcceptCellDataAndCellSize. It stretches the viewport's parent so sizeDelta later acts as
        /// an inset, builds the first pool, turns off horizontal scrolling and subscribes
        /// OnValueChanged, which drives each later refresh.
        /// </summary>
        public void InitializeComponent(ScrollListViewCell perfab, float cellPrefabWidth, float cellPrefabHeight, float cellPrefabInterval, bool autoHideScrollbar = true) {
            if (isInitialized) {
                return;
            }

            //初期化フラグを立てる
            isInitialized = true;
            isAutoHideScrollbar = autoHideScrollbar;

            viewportParent = viewport.parent.GetComponent<RectTransform>();
            viewportParent.anchorMin = Vector2.zero;
            viewportParent.anchorMax = Vector2.one;

            //パラメータの設定
            AcceptCellPrefab(perfab, cellPrefabWidth, cellPrefabHeight, cellPrefabInterval);

            if (infinitVerticalScrollRectTransform == null) {
                //キャッシュ
                infinitVerticalScrollRectTransform = GetComponent<RectTransform>();
            }
            //範囲の計算
            CalculateRange();
            //キャッシュセル作成
            CreateCacheCell();
            //横里要素は無し
            horizontal = false;
            //スクロール時に呼ばれるメソッド登録
            onValueChanged.AddListener(OnValueChanged);
        }

        /// <summary>
        /// セルとなるデータを受け取りスクエアのサイズを再計算する
        /// </summary>
        /// <param name="cellDataObjects">スクロールリストのアイテム一つ一つの情報</param>
        public void AcceptCellDataAndCellSize<T>(List<T> cellDataObjects, float newCellWidth, float newCellHeight, float newCellInterval) {
            // The new sizes apply to the rects built in AcceptCellData.
            cellWidth = newCellWidth;
            cellHeight = newCellHeight;
            cellInterval = newCellInterval;
            isCreateCacheCell = false;
            AcceptCellData(cellDataObjects);
        }

        public void AcceptCellData<T>(List<T> cellDataObjects) {
            // Stops inertia so the old velocity does not carry onto the new content.
            StopMovement();

            // Vertical step per item, e.g. 110 for height 100 and interval 10.
            float sizeCell = cellHeight + cellInterval;

            // Releasing old blocks frees their pooled views and clears activeCellDatas.
            DisposeAcceptedCellDatas();

            // Hide all cached cells.
            foreach (var cell in cachedCells) {
                // Block disposal frees views without hiding them, so the pool is hidden here; the
                // next refresh shows the views that are in range.
                cell.Hide();
            }

            // Create cell data and cell blocks.
            int index = 0;
            // Last item built; a new block takes it so the block's rect starts where the next item
            // goes.
            CellData previousCell = null;
            foreach (T dataObject in cellDataObjects) {
                var cellData = new CellData {
                    CellRect = new Rect(0, index * -sizeCell, cellWidth, cellHeight),
                    Data = dataObject,
                };
                // Items start unbound; only ActiveInRangeCell attaches views.
                cellData.InActive();
                
                // Group cells into Blocks *Reason: if cells were not divided, when adding or removing cells, all cell position are recalculated.
                // Divide "cellCountPerBlock" count of cells into Block
                int cellBlockId = Mathf.FloorToInt(index / (float)cellCountPerBlock);
                // Items arrive in order, so a new block is needed exactly when the block id
                // reaches the block count.
                if (cellBlocks.Count <= cellBlockId) {
                    cellBlocks.Add(new CellBlock(previousCell, cellInterval));
                }
                cellBlocks[cellBlockId].AddCellData(cellData);

                previousCell = cellData;
                index++;
            }
            
            // Expand content.
            var contentSize = content.sizeDelta;
            // Total height without the trailing gap: 5 items at step 110 give 550 - 10 = 540.
            contentSize.y = sizeCell * index - cellInterval;
            content.sizeDelta = contentSize;

            if (verticalScrollbar != null) {
                var scrollbarRectTransform = verticalScrollbar.GetComponent<RectTransform>();
                // When auto-hide is on and the content fits, the scrollbar is scaled to zero and
                // the viewport parent gets full width. Otherwise the scrollbar is shown and the
                // parent is narrowed by its width. viewportParent is assigned in
                // InitializeComponent, which must run first.
                if (isAutoHideScrollbar && !ContentHightIsOutOfViewport()) {
                    viewportParent.sizeDelta = new Vector2(0, 0);
                    scrollbarRectTransform.localScale = Vector3.zero;
                }
                else {
                    var scrollbar = verticalScrollbar.GetComponent<RectTransform>();
                    verticalScrollbar.GetComponent<RectTransform>().localScale = Vector3.one;
                    viewportParent.sizeDelta = new Vector2(-scrollbar.rect.width, 0);
                }
            }

            SetDirty();
            // Defers the visible-cell refresh to LateUpdate.
            isAcceptedDataForInitialize = true;
        }

        /// <summary>
        /// Has a 1-unit tolerance, so content of 500.5 inside a 500 viewport counts as fitting.
        /// </summary>
        public bool ContentHightIsOutOfViewport() => content.rect.height > viewport.rect.height + 1;

        private void DisposeAcceptedCellDatas() {
            foreach (var cb in cellBlocks) {
                cb.Dispose();
            }
            cellBlocks.Clear();
            activeCellDatas.Clear();
        }
        
        public override void OnDrag(PointerEventData data) {
            if (CanScrollOnDrag) {
                base.OnDrag(data);
            }
        }

        public override void OnScroll(PointerEventData data) {
            if (OnScrollEvent != null) {
                OnScrollEvent(data);
            }
            else {
                base.OnScroll(data);
            }
        }

        protected override void LateUpdate() {
            // Refreshes once per accepted data set, before the base ScrollRect's LateUpdate runs.
            if (isAcceptedDataForInitialize) {
                isAcceptedDataForInitialize = false;
                CangeCellStateToActiveOrInActive();
            }

            base.LateUpdate();
        }

        /// <summary>
        /// Rect spanning up to 100 consecutive items, used to skip whole groups in the viewport
        /// test.
        /// </summary>
        private class CellBlock {
            private readonly float acceptedCellInterval;
            public readonly List<CellData> Cells = new List<CellData>();
            public Rect CellBlockRect;

            public CellBlock(CellData beforeCellData, float cellInterval) {
                acceptedCellInterval = cellInterval;
                if (beforeCellData != null) {
                    // Starts at the slot after the previous item: item 99 at y -10890 with height
                    // 100 and interval 10 gives -11000, which is item 100's y. The first block
                    // keeps a zero rect at the origin.
                    CellBlockRect = new Rect(beforeCellData.CellRect.x, beforeCellData.CellRect.y - beforeCellData.CellRect.height - acceptedCellInterval, 0, 0);
                }
            }

            public void AddCellData(CellData cellData) {
                Cells.Add(cellData);
                CellBlockRect.width = cellData.CellRect.width;
                // Each item adds its height plus the gap, so a full block of height-100 items
                // spans 100 × 110 = 11000.
                CellBlockRect.height += cellData.CellRect.height + acceptedCellInterval;
            }

            /// <summary>
            /// Frees each item's view without hiding it or raising events.
            /// </summary>
            public void Dispose() {
                Cells.ForEach(cell => cell.Dispose());
                Cells.Clear();
            }
        }

        private class CellData {
            public bool IsActive { get; private set; }
            public Rect CellRect;
            public ScrollListViewCell Cell { get; private set; }
            public object Data;

            /// <summary>
            /// If a view is bound, clears its in-use flag, hides it and calls its OnInActiveCell
            /// hook before dropping the reference; without a view only IsActive changes.
            /// </summary>
            public void InActive() {
                IsActive = false;
                if (Cell != null) {
                    Cell.IsActiveCell = false;

                    Cell.Hide();
                    Cell.OnInActiveCell(Data);
                }

                Cell = null;
            }

            /// <summary>
            /// OnActiveCell runs before Show, so the view receives its data before it becomes
            /// visible.
            /// </summary>
            public void Active(ScrollListViewCell listViewCell) {
                IsActive = true;
                Cell = listViewCell;
                Cell.IsActiveCell = true;

                Cell.OnActiveCell(Data);
                Cell.Show();
            }

            /// <summary>
            /// Frees the view for reuse and drops the data; no hiding and no hooks run here.
            /// </summary>
            public void Dispose() {
                if (Cell != null) {
                    Cell.IsActiveCell = false;
                }
                Data = null;
                Cell = null;
            }
        }
    }
}
