/*
 * Keeps two lists of rows built from board cells: regular items and presets. Each row shows the
 * cell's sprite, an editable weight text and an optional limit text. Clicking a cell adds it to
 * items unless it is already there, in which case its row pulses; holding P adds it to presets
 * instead. InitByData adds rows for saved entries. GetItems and GetPresets read the row texts back
 * into EditorAdditionalItem values, so amounts and limits live in the text fields between load and
 * save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace EditorScene
{
    public class EditorAddictionalPopup : MonoBehaviour
    {
        public View view;
        public Data data;

        public List<Item> items;
        public List<Item> presets;
        [HideInInspector] public Item currentItem;

        /// <summary>
        /// Optional callback giving a starting weight for a cell. InitByData sets it, and AddItem
        /// applies it to every row created afterward.
        /// </summary>
        private Func<EditorController.CellData, int> defaultAmount;

        [Serializable]
        public class View
        {
            public Transform itemsTransform;
            public Transform presetsTransform;
        }

        [Serializable]
        public class Data
        {
            public GameObject itemPrefab;
            public List<BoardEditorObject> cellsList;
        }

        [Serializable]
        public class Item
        {
            public GameObject gameObject;
            public BoardEditorObject editorObject;
            public View view = new View();

            public Item(GameObject gameObject)
            {
                this.gameObject = gameObject;
            }

            public void UpdateView()
            {
                if (gameObject != null)
                {
                    // Shows the sprite that BoardEditorObject.Init captured into the cell data, so
                    // Init must already have run on that cell.
                    view.imageIcon.GetComponent<Image>().sprite = editorObject.data.sprite;
                }
            }

            [Serializable]
            public class View
            {
                public Button btnRemove;
                public Image imageIcon;
                public TextMeshProUGUI textWeights;
                public TextMeshProUGUI textLimits;
            }
        }

        private void Start()
        {
            // Each cell button gets one listener here, so every click either adds to presets, adds
            // to items, or pulses an existing row.
            data.cellsList.ForEach(editorObj =>
            {
                editorObj.GetComponent<Button>().onClick.AddListener(delegate
                {
                    bool isPresetKeyHeld = Input.GetKey(KeyCode.P);

                    // Only the items list is searched, so a cell can appear once in items but any
                    // number of times in presets.
                    Item foundItem = items.Find(x => x.editorObject == editorObj);

                    if (isPresetKeyHeld)
                    {
                        AddItem(editorObj, true);
                    }
                    else if (foundItem == null)
                    {
                        AddItem(editorObj);
                    }
                    else
                    {
                        // Resetting the scale and killing running tweens before the punch keeps
                        // quick repeated clicks from stacking and leaving the row at a drifted
                        // size.
                        foundItem.gameObject.transform.localScale = Vector3.one;
                        foundItem.gameObject.transform.DOKill();
                        foundItem.gameObject.transform.DOPunchScale(Vector3.one * 0.2f, 0.2f, 3);
                    }
                });
            });
        }

        /// <summary>
        /// The parameter named presets hides the field of the same name. Inside this method it
        /// means the incoming saved list, while AddItem still appends to the field.
        /// </summary>
        public void InitByData(List<EditorAdditionalItem> wieghts, List<EditorAdditionalItem> presets = null,
            Func<EditorController.CellData, int> defaultAmount = null)
        {
            // Stored before any rows are made, so AddItem writes the default weight first and the
            // loops below then overwrite it with the saved amount.
            this.defaultAmount = defaultAmount;
            foreach (var w in wieghts)
            {
                // Matches a saved entry to a board cell by both type and counter; the first match
                // wins.
                var findedCell = data.cellsList.Find(x => x.data.type == w.type && x.data.counter == w.counter);
                var item = AddItem(findedCell);
                item.view.textWeights.text = w.amount.ToString();
                if (item.view.textLimits != null)
                {
                    item.view.textLimits.text = w.limit.ToString();
                }
            }

            if (presets == null)
            {
                presets = new List<EditorAdditionalItem>();
            }

            foreach (var p in presets)
            {
                var findedCell = data.cellsList.Find(x => x.data.type == p.type && x.data.counter == p.counter);
                var item = AddItem(findedCell, true);
                item.view.textWeights.text = p.amount.ToString();
                if (item.view.textLimits != null)
                {
                    item.view.textLimits.text = p.limit.ToString();
                }
            }
        }

        private Item AddItem(BoardEditorObject editorObject, bool toPreset = false)
        {
            var go = Instantiate(data.itemPrefab);
            // worldPositionStays false keeps the prefab's local layout under the chosen container.
            go.transform.SetParent(!toPreset ? view.itemsTransform : view.presetsTransform, false);

            var item = new Item(go);

            item.view.btnRemove = go.transform.Find("btnRemove").GetComponent<Button>();
            item.view.imageIcon = go.transform.Find("icon").GetComponent<Image>();
            
            // Texts are found by object name. Text_Limits may be absent, which leaves textLimits
            // null, and every reader of it checks for that.
            item.view.textWeights = go.GetComponentsInChildren<TextMeshProUGUI>().ToList().Find(x => x.name == "Text_Weights");
            item.view.textLimits = go.GetComponentsInChildren<TextMeshProUGUI>().ToList().Find(x => x.name == "Text_Limits");

            item.view.btnRemove.onClick.AddListener(delegate
            {
                // Clearing the listeners first makes the removal run only once, even if the button
                // is clicked again during the shrink.
                item.view.btnRemove.onClick.RemoveAllListeners();
                // Moving the row to the container's parent takes it out of the list layout at
                // once, while it shrinks for 0.2 s before being destroyed.
                item.gameObject.transform.SetParent(item.gameObject.transform.parent.parent);
                item.gameObject.transform.DOScale(Vector3.zero, 0.2f).OnComplete(() => Destroy(item.gameObject));

                // The row sits in only one of the two lists; List.Remove on the other simply
                // returns false.
                items.Remove(item);
                presets.Remove(item);
            });

            item.editorObject = editorObject;
            item.UpdateView();

            // From() makes the row grow from zero to its prefab scale as an entrance animation.
            item.gameObject.transform.DOScale(Vector3.zero, 0.2f).From();

            if (defaultAmount != null)
            {
                item.view.textWeights.text = defaultAmount(item.editorObject.data).ToString();
            }

            if (!toPreset)
            {
                items.Add(item);
            }
            else
            {
                presets.Add(item);
            }

            return item;
        }

        private EditorAdditionalItem GetItem(Item item)
        {
            var editorAdditionalItem = new EditorAdditionalItem();
            // A row without a cell yields null, which GetItems skips.
            if (item.editorObject == null)
            {
                return null;
            }

            editorAdditionalItem.counter = item.editorObject.data.counter;
            editorAdditionalItem.type = item.editorObject.data.type;
            if (item.view.textLimits != null)
            {
                // int.Parse throws on empty or non-numeric text, so these fields must hold whole
                // numbers when saving.
                editorAdditionalItem.limit = int.Parse(item.view.textLimits.text);
            }

            editorAdditionalItem.amount = int.Parse(item.view.textWeights.text);

            // A limit of 0 is stored as -1, and 0 is also the value when the row has no limit
            // text. For example, limit text "0" or no limit text both give -1, while "5" stays 5.
            if (editorAdditionalItem.limit == 0)
            {
                editorAdditionalItem.limit = -1;
            }
            return editorAdditionalItem;
        }

        /// <summary>
        /// Converts each regular row through GetItem, in list order, dropping rows that have no
        /// cell.
        /// </summary>
        public List<EditorAdditionalItem> GetItems()
        {
            var ret = new List<EditorAdditionalItem>();
            foreach (var item in items)
            {
                var editorAdditionalItem = GetItem(item);
                if (editorAdditionalItem == null) continue;
                ret.Add(editorAdditionalItem);
            }
            return ret;
        }

        /// <summary>
        /// Applies the same conversion as GetItem to the presets list, skipping rows that lack a
        /// cell.
        /// </summary>
        public List<EditorAdditionalItem> GetPresets()
        {
            var ret = new List<EditorAdditionalItem>();
            foreach (var item in presets)
            {
                var editorAdditionalItem = new EditorAdditionalItem();
                if (item.editorObject == null)
                {
                    continue;
                }

                editorAdditionalItem.counter = item.editorObject.data.counter;
                editorAdditionalItem.type = item.editorObject.data.type;
                if (item.view.textLimits != null)
                {
                    editorAdditionalItem.limit = int.Parse(item.view.textLimits.text);
                }
                editorAdditionalItem.amount = int.Parse(item.view.textWeights.text);

                if (editorAdditionalItem.limit == 0)
                {
                    editorAdditionalItem.limit = -1;
                }

                ret.Add(editorAdditionalItem);
            }

            return ret;
        }
    }
}
