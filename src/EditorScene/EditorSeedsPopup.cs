/*
 * Lists level seeds as rows, each with a seed number, an editable weight, and play and delete
 * buttons. The popup also shows the count, sum and integer average of the weights. Init must run
 * first: it stores the play callback, creates rows for the given seeds and wires the generate
 * button. Adding or deleting a row, or editing a weight, recomputes the stats from GetSeeds, which
 * rereads each row's texts. The UI texts are therefore the only store of seed values.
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
    public class EditorSeedsPopup : MonoBehaviour
    {
        public View view;
        public Data data;

        public List<Item> items;

        /// <summary>
        /// Callback from Init that receives a row's seed number when its play button is pressed.
        /// </summary>
        private Action<int> playSeed;

        [Serializable]
        public class View
        {
            public TMP_InputField amountInput;
            public TMP_InputField weightInput;
            public Button generateBtn;
            public TMP_Text statsTxt;
            public Transform itemsTransform;
        }

        [Serializable]
        public class Data
        {
            public GameObject itemPrefab;
        }

        public void Init(List<LevelSeed> seeds, Action<int> playSeed)
        {
            this.playSeed = playSeed;
            foreach (var seed in seeds)
            {
                AddItem(seed);
            }

            // Generate reads both inputs with int.Parse, which throws on empty or non-numeric
            // text. Each new seed gets a fresh System.Random value, from 0 up to int.MaxValue - 1,
            // and the typed weight.
            view.generateBtn.onClick.AddListener(() =>
            {
                var weight = int.Parse(view.weightInput.text);
                var amount = int.Parse(view.amountInput.text);
                var rnd = new System.Random();
                for (int i = 0; i < amount; i++)
                {
                    var seed = new LevelSeed();
                    seed.seed = rnd.Next();
                    seed.weight = weight;
                    AddItem(seed);
                }

                RebuildStats();
            });

            RebuildStats();
        }

        private Item AddItem(LevelSeed seed)
        {
            var go = Instantiate(data.itemPrefab);
            go.transform.SetParent(view.itemsTransform, false);
            var item = new Item(go.transform, seed
                , it =>
                {
                    // Reparenting to the grandparent drops the row from the list layout while it
                    // shrinks. Removing it from items before RebuildStats keeps it out of the
                    // totals.
                    it.Transform.SetParent(it.Transform.parent.parent);
                    it.Transform.DOScale(Vector3.zero, 0.2f)
                        .OnComplete(() => { Destroy(it.Transform.gameObject); });
                    items.Remove(it);
                    RebuildStats();
                }
                , it =>
                {
                    playSeed.Invoke(it.GetSeed().seed);
                }, _=>RebuildStats());
            go.transform.DOScale(Vector3.zero, 0.2f)
                .From();
            items.Add(item);
            return item;
        }

        private void RebuildStats()
        {
            var weights = GetSeeds().Select(s => s.weight);
            var amount = weights.Count();
            if (amount == 0)
            {
                // With no rows, a fixed message replaces the totals, which also avoids dividing by
                // zero.
                view.statsTxt.text = "Нечего нет!";
            }
            else
            {
                var sum = weights.Sum();
                // Integer division: weights 3 and 4 give sum 7 and average 3.
                var average = sum / amount;
                view.statsTxt.text = $"Amount: {amount} Sum: {sum} Average: {average}";
            }
        }

        [Serializable]
        public class Item
        {
            public readonly Transform Transform;
            private readonly Button playBtn;

            private readonly Button delBtn;
            private readonly TMP_Text seedText;
            private readonly TMP_InputField weightInput;

            /// <summary>
            /// Finds its controls by child name and wires them to the popup's callbacks.
            /// </summary>
            public Item(Transform transform, LevelSeed seed, Action<Item> onDelete, Action<Item> onPlay,
                Action<Item> onChange)
            {
                Transform = transform;
                delBtn = transform.Find("btn_del").GetComponent<Button>();
                playBtn = transform.Find("btn_play").GetComponent<Button>();
                seedText = transform.Find("txt_seed").GetComponent<TMP_Text>();
                weightInput = transform.Find("txt_input_weight").GetComponent<TMP_InputField>();

                // Each button drops its own listeners on first click, so delete and play fire at
                // most once per row.
                delBtn.onClick.AddListener(() =>
                {
                    delBtn.onClick.RemoveAllListeners();
                    onDelete.Invoke(this);
                });
                playBtn.onClick.AddListener(() =>
                {
                    playBtn.onClick.RemoveAllListeners();
                    onPlay.Invoke(this);
                });
                weightInput.onValueChanged.AddListener(_ => { onChange.Invoke(this); });

                // The texts are the only copy of the seed; GetSeed parses them back.
                seedText.text = seed.seed.ToString();
                weightInput.text = seed.weight.ToString();
            }

            public LevelSeed GetSeed()
            {
                var seed = new LevelSeed();
                seed.seed = int.Parse(seedText.text);
                // An empty or non-numeric weight field makes int.Parse throw here. RebuildStats
                // calls this for every row after any weight edit.
                seed.weight = int.Parse(weightInput.text);
                return seed;
            }
        }

        public List<LevelSeed> GetSeeds()
        {
            // Builds fresh LevelSeed values from each row's current texts, in row order.
            return items.Select(item => item.GetSeed()).ToList();
        }
    }
}
