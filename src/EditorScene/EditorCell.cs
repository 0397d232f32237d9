/*
 * A grid cell in a level editor that stacks one image per board piece placed on it and keeps the
 * matching records in items. A left press or a drag onto the cell paints the editor's current
 * piece through UpdateView, which clears other pieces before AddItem builds the image and its
 * record. A right press or drag resets the cell to the floor entry with counter -1. Holding the
 * left button for HOLD_TIME over a generator, or over such a floor, opens a popup whose weights
 * and presets are read back when the editor's screen lock closes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace EditorScene
{
    public class EditorCell : MonoBehaviour, IPointerEnterHandler, IPointerDownHandler, IPointerExitHandler
    {
        /// <summary>
        /// Grid coordinates; AddItem finds the 2x2 neighbours in board.cells by adding 1 to x and
        /// y.
        /// </summary>
        public int x, y;
        public EditorController editor;

        [Serializable]
        public class AdditionalPopup
        {
            public GameObject gameObject;
            /// <summary>
            /// Seconds the left button has been held; OnPointerDown resets it to 0.
            /// </summary>
            public float timerClick;
            public const float HOLD_TIME = 0.2f;
        }

        private AdditionalPopup additionalPopup = new AdditionalPopup();

        /// <summary>
        /// One record per piece layer, each owning a child GameObject of this cell.
        /// </summary>
        public List<EditorController.CellData> items = new List<EditorController.CellData>();
        /// <summary>
        /// Filled from the popup when it closes; ClearAllBlocksExcept empties weights but leaves
        /// presets.
        /// </summary>
        public List<EditorAdditionalItem> weights = new List<EditorAdditionalItem>();
        public List<EditorAdditionalItem> presets = new List<EditorAdditionalItem>();
        /// <summary>
        /// Set by OnPointerDown and cleared on pointer exit or popup close; Update only counts the
        /// hold while it is set.
        /// </summary>
        private bool clicked;
        private List<EditorController.CellData> cashedBoard;
        /// <summary>
        /// Label created for Apples and PotBank pieces; ClearAllBlocksExcept destroys its object.
        /// </summary>
        TextMeshProUGUI text;

        public EditorArea Area;

        private void Update()
        {
            // After the hold passes 0.2 s, OpenAdditionalPopup runs every frame while the button
            // stays down; its guard keeps it to one popup.
            if (Input.GetMouseButton(0) && clicked)
            {
                if (additionalPopup.timerClick < AdditionalPopup.HOLD_TIME)
                    additionalPopup.timerClick += Time.deltaTime;
                else
                    OpenAdditionalPopup();
            }
        }

        public void Click()
        {
            // In area mode a click places an area instead of painting a piece.
            if(editor.IsShowAreas == true){
                AddArea();
                return;
            }

            UpdateView();
        }

        public void AddArea()
        {
            // A cell holds at most one area, so the old one is destroyed before a new one is made.
            if(Area != null){
                Area.Destroy();
            }

            // The area is parented to the scroll rect's first child, so it scrolls with the board
            // content.
            var objArea = Instantiate(editor.data.PrefabArea, Vector2.zero, Quaternion.identity, editor.view.ScrollRect.transform.GetChild(0));
            Area = objArea.GetComponent<EditorArea>();
            Area.Cell = this;
            // The area clears this reference itself when destroyed, so Area never points at a
            // destroyed area.
            Area.OnDestroy += () =>
            {
                Area = null;
            };
        }

        void AddItem(BoardObjectType type, int count)
        {
            // Apples and PotBank cover a 2x2 block: the right, lower and lower-right cells are
            // wiped and given floor with counter 0. At the right or bottom edge a neighbour is
            // missing, Find returns null and the catch branch runs.
            if(type == BoardObjectType.Apples || type == BoardObjectType.PotBank)
            {
                try
                {
                    var rightCell = editor.board.cells.Find(item => item.x == x + 1 && item.y == y);
                    var lowerCell = editor.board.cells.Find(item => item.x == x && item.y == y + 1);
                    var lowerRightCell = editor.board.cells
                        .Find(item => item.x == x + 1 && item.y == y + 1);

                    rightCell.ClearAllBlocksExcept();
                    lowerCell.ClearAllBlocksExcept();
                    lowerRightCell.ClearAllBlocksExcept();

                    rightCell.AddItem(BoardObjectType.Floor, 0);
                    lowerCell.AddItem(BoardObjectType.Floor, 0);
                    lowerRightCell.AddItem(BoardObjectType.Floor, 0);

                    // Label placed at the cell's origin; for Apples the text is replaced further
                    // down with counter + 1.
                    var obj = Instantiate(Resources.Load<GameObject>("TextEditorCell"), Vector3.one, Quaternion.identity, transform);
                    text = obj.GetComponent<TextMeshProUGUI>();
                    obj.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;
                    text.text = "2";
                }
                catch(Exception ex)
                {
                    App.LogException(this, ex);
                    // cashedBoard is a copy of the pieces held before ClearAllBlocksExcept last ran,
                    // so this restores those that are no longer here.
                    cashedBoard?.Where(x => !items.Contains(x)).ToList().ForEach(x => AddItem(x.type, x.counter));
                    return;
                }
            }

            var data = editor.data;
            // A floor with a positive count records a wind entry whose direction is cast from
            // count, then looks up the plain floor sprite. Example: Floor, 2 adds wind with
            // direction 2 and draws the counter-0 floor.
            if(type == BoardObjectType.Floor && count > 0)
            {
                data.currentBoard.wind.Add(new EditorWind.Data() { Cell = this, Direction = (Cell.Direction)(count) });
                count = 0;
            }

            if (type == BoardObjectType.Portal)
            {
                // An explicit portal number raises portalCount to it and makes the count positive.
                // Example: portalCount -3, count 5 sets it to 5.
                if(count > Mathf.Abs(editor.board.portalCount))
                {
                    editor.board.portalCount = count;
                }
            }

            // Unlike Floor, a generator keeps its count, so the sprite lookup below still uses it.
            if (type == BoardObjectType.Generator && count > 0)
            {
                data.currentBoard.wind.Add(new EditorWind.Data() { Cell = this, Direction = (Cell.Direction)(count) });
            }
              

            var cellSize = data.currentBoard.grid.cellSize;

            // Exact type and counter match first, else the first entry of the type; cellDataView
            // must hold an entry for the type.
            var cell = editor.data.cellDataView.Find(x => x.type == type && x.counter == count);

            if(cell == null)
                cell = editor.data.cellDataView.Find(x => x.type == type);

            var gem = new GameObject(cell.gameObject.name);
            gem.transform.SetParent(gameObject.transform, false);

            var img = gem.AddComponent<Image>();
            img.sprite = cell.sprite;
            img.SetNativeSize();
            // These types are drawn half-transparent so the pieces beneath them stay visible.
            if (type == BoardObjectType.Box 
                || type == BoardObjectType.Ice
                || type == BoardObjectType.Sand
                || type == BoardObjectType.Cloud)
            {
                img.color = new Color(1, 1, 1, 0.5f);
            }
            // Width is fitted to the cell and height scaled by the same factor. Example: cell
            // width 100, sprite 50x80 gives 100x160.
            var srcSize = img.rectTransform.sizeDelta;
            var scale = cellSize.x / srcSize.x;
            img.rectTransform.sizeDelta = new Vector2(cellSize.x, srcSize.y * scale);
            // Off so pointer events reach the cell and not its child images.
            img.raycastTarget = false;

            var block = new EditorController.CellData(type);
            block.counter = count;
            block.gameObject = gem;
            items.Add(block);

            // From() animates the new image from zero up to its current scale.
            gem.transform.DOScale(Vector3.zero, 0.2f).From().SetEase(Ease.OutSine);

            SortItemsIndex();

            // The apple image is doubled and shifted by half its size so it covers the 2x2 block.
            // The label shows counter + 1.
            if (type == BoardObjectType.Apples)
            {
                var imgRect = img.GetComponent<RectTransform>();
                imgRect.anchoredPosition += imgRect.sizeDelta / 2;
                imgRect.sizeDelta = imgRect.sizeDelta * 2;

                block.counter = block.counter == 0 ? 0 : block.counter;

                text.text = (block.counter + 1).ToString();
            }

            // The sign of portalCount tracks pairing. When it is positive, a new id is handed out
            // and the count is negated to await a partner; the partner takes the negative id and
            // flips the count back. Example: from 0 the first portal gets 1 and the count becomes
            // -1, then the second gets -1 and the count becomes 1.
            if (type == BoardObjectType.Portal && count == 0)
            {
                if(editor.board.portalCount < 0)
                {
                    block.counter = editor.board.portalCount;
                    editor.board.portalCount *= -1;
                }
                else
                {
                    editor.board.portalCount++;
                    block.counter = editor.board.portalCount;
                    editor.board.portalCount *= -1;
                    Debug.Log(editor.board.portalCount);
                }
            }

            // The second portal of a pair (counter of 0 or below) is turned 180 degrees.
            if (type == BoardObjectType.Portal && block.counter <= 0)
            {
                block.gameObject.transform.rotation = Quaternion.Euler(0, 0, 180);
            }

            if(type == BoardObjectType.Fence)
            {
                // Fence counter selects rotation: 0 gives 180, 1 gives 90, 2 gives 0 degrees.
                block.gameObject.transform.rotation = Quaternion.Euler(0, 0, 180 - 90 * block.counter);
            }
        }

        /// <summary>
        /// Moves Cover to the back and Chain, then Cloud, to the front, so Cloud ends above Chain.
        /// </summary>
        void SortItemsIndex()
        {
            var cover = items.Find(x => x.type == BoardObjectType.Cover);
            if (cover != null) cover.gameObject.transform.SetSiblingIndex(0);

            var chain = items.Find(x => x.type == BoardObjectType.Chain);
            if (chain != null) chain.gameObject.transform.SetSiblingIndex(chain.gameObject.transform.parent.childCount);

            var cloud = items.Find(x => x.type == BoardObjectType.Cloud);
            if (cloud != null) cloud.gameObject.transform.SetSiblingIndex(cloud.gameObject.transform.parent.childCount);
        }

        private void OpenAdditionalPopup()
        {
            // Only one popup exists at a time; Update keeps calling this while the button is held.
            if (additionalPopup.gameObject != null)return;

            var itemGenerator = items.Find(o => o.type == BoardObjectType.Generator);
            if(itemGenerator == null)
                itemGenerator = items.Find(o => o.type == BoardObjectType.Floor && o.counter == -1);

            if(itemGenerator != null)
            {
                var prefab = editor.addictionalCellSettings.wieghtsPrefab;
                additionalPopup.gameObject = Instantiate(prefab);
                additionalPopup.gameObject.transform.SetParent(editor.view.mainPanel.transform, false);
                var popup = additionalPopup.gameObject.GetComponent<EditorAddictionalPopup>();
                // When the lock closes, the popup's items are copied back before it is destroyed.
                // Closing also clears clicked, which stops the hold timer.
                editor.LockScreen(() =>
                {
                    weights = popup.GetItems();
                    presets = popup.GetPresets();
                    CloseAdditionalPopup();
                });
                // Made the last sibling so the popup draws above the main panel.
                additionalPopup.gameObject.transform.SetSiblingIndex(additionalPopup.gameObject.transform.parent.childCount);

                popup.InitByData(weights, presets, null);

                popup.gameObject.transform.DOScale(Vector3.zero, 0.2f).From();
            }
        }

        private void CloseAdditionalPopup()
        {
            if(additionalPopup.gameObject != null)
            {
                Destroy(additionalPopup.gameObject);
                // clicked is reset only if a popup existed.
                clicked = false;
            }
        }

        public void UpdateView()
        {
            UpdateView(editor.data.currentCellData);
        }

        public void UpdateView(EditorController.CellData data)
        {
            EditorController.CellData block = null;

            // Painting Apples again cycles the counter 0 to 8 and wraps, so the label runs 1 to 9.
            // Example: counter 8 becomes 0 and the label shows "1".
            block = items.Find(x => x.type == data.type);
            if(block != null && block.type == BoardObjectType.Apples)
            {
                block.counter = block.counter >= 8 ? 0 : block.counter + 1;
                text.text = (block.counter + 1).ToString();
                return;
            }

            // The same type with the same counter is already here, so nothing changes.
            block = items.Find(x => x.type == data.type && x.counter == data.counter);
            if(block != null)
            {
                return;
            }

            // Only pieces whose type is listed in incompatibleTypes survive the clear.
            ClearAllBlocksExcept(data.incompatibleTypes.ToArray());
            AddItem(data.type, data.counter);
        }

        /// <summary>
        /// Places a piece directly, with no duplicate or Apples checks; clearAll false stacks it on
        /// the current pieces.
        /// </summary>
        public void UpdateViewSecond(BoardObjectType type, int count, bool clearAll = true)
        {
            if(clearAll)
                ClearAllBlocksExcept();
            
            AddItem(type, count);
        }

        /// <summary>
        /// With no types given, every piece is removed. The loop runs backwards so RemoveAt never
        /// shifts an index it has yet to visit. DOKill stops a running scale tween before its
        /// object is destroyed.
        /// </summary>
        public void ClearAllBlocksExcept(params BoardObjectType[] types)
        {
            if(text != null)
            {
                DestroyImmediate(text.gameObject);
            }
            
            weights.Clear();
            
            // This is a copy of items, so it keeps the pieces the loop below removes.
            cashedBoard = new List<EditorController.CellData>(items);
            for(int i = items.Count - 1; i >= 0; i--)
            {
                var block = items[i];
                if(!types.Contains(block.type))
                {
                    if (block.gameObject != null)
                    {
                        block.gameObject.transform.DOKill();
                        DestroyImmediate(block.gameObject);
                    }
                    items.RemoveAt(i);
                }
            }
        }

        void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
        {
            additionalPopup.timerClick = 0f;
            clicked = true;
            // Scrolling is turned off so that dragging paints cells instead of moving the view.
            editor.view.ScrollRect.enabled = false;

            // Right press erases. Any portal here has its partner, with the opposite counter,
            // removed from whichever cell holds it. Each cell checked before the partner is found
            // makes portalCount positive.
            if (Input.GetMouseButton(1))
            {
                var emptyItem = editor.data.cellDataView.Find(x => x.type == BoardObjectType.Floor && x.counter == -1);
                if(items.Count == 1 && items[0].type == BoardObjectType.Floor && items[0].counter == -1)
                    emptyItem = editor.data.cellDataView.Find(x => x.type == BoardObjectType.Floor && x.counter == -1);
                var portal = items.Find(x => x.type == BoardObjectType.Portal);
                if (portal != null)
                {
                    foreach (var cell in editor.board.cells)
                    {
                        var portalPair = cell.items.Find(x => x.type == BoardObjectType.Portal && x.counter == -portal.counter);
                        if (portalPair != null)
                        {
                            if (portalPair.gameObject != null)
                            {
                                portalPair.gameObject.transform.DOKill();
                                DestroyImmediate(portalPair.gameObject);
                            }
                            cell.items.Remove(portalPair);
                            break;
                        }
                        else
                        {
                            editor.board.portalCount = Mathf.Abs(editor.board.portalCount);
                        }
                    }
                   
                }

                ClearAllBlocksExcept();
                // cellDataView must contain the floor entry with counter -1.
                AddItem(emptyItem.type, emptyItem.counter);
            }
        }

        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
        {
            // Holding the left button while entering paints the current piece, so a drag paints a
            // line.
            if (Input.GetMouseButton(0))
            {
                editor.view.ScrollRect.enabled = false;
                UpdateView();
            }

            // Right drag erases like a right press, but leaves portal partners in place.
            if (Input.GetMouseButton(1))
            {
                editor.view.ScrollRect.enabled = false;
                var emptyItem = editor.data.cellDataView.Find(x => x.type == BoardObjectType.Floor && x.counter == -1);
                if(items.Count == 1 && items[0].type == BoardObjectType.Floor && items[0].counter == -1)
                    emptyItem = editor.data.cellDataView.Find(x => x.type == BoardObjectType.Floor && x.counter == -1);

                ClearAllBlocksExcept();
                AddItem(emptyItem.type, emptyItem.counter);
            }
        }

        void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
        {
            // Leaving the cell cancels the hold, so the popup cannot open.
            clicked = false;
        }
    }
}
