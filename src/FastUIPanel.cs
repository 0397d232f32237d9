/*
 * Shows a keyboard hint over each of the bot's best moves and plays the move once its key is
 * typed. Update reads the board from the level manager every frame: it creates hints while the
 * board is idle, clears them while it is completed or changing, and polls the keyboard while hints
 * exist. Keys come from GenerateKeys and are prefix-free, so finishing one key cannot also
 * complete a longer one. Playing a move clears every hint; new ones appear once the board is idle
 * again.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FastUIPanel : BasePanel {
    [SerializeField] private GameObject hintPrefab;
    private Board board;
    private const string KEY_CHARS = "asdfqwer";

    /// <summary>
    /// Setting null clears every hint.
    /// </summary>
    public Board Board {
        get { return this.board; }
        set {
            board = value;
            if(value == null)
                Clear();
        }
    }

    private void Update() {
        Board = App.LevelManager.Board;
        if(Board == null)
            return;
        // Hints only make sense on a settled board that is still in play.
        bool active = !Board.IsCompleted && !Board.IsChanging;
        if(!active && hints.Count > 0) {
            Clear();
        } else if(active && hints.Count == 0) {
            CreateHints();
        }
        if(hints.Count > 0) {
            DetectInput();
        }
    }

    /// <summary>
    /// Generates prefix-free keys. Once the single letters run out, the earliest key is removed and
    /// reused as a prefix, so that no key begins another one. For 10 keys: s d f q w e r aa as ad.
    /// </summary>
    private List<string> GenerateKeys(int amount) {
        // One requested key yields just "a"; zero or fewer yields an empty list.
        List<string> result = new List<string>();
        if(amount <= 0)
            return result;
        string prefix = string.Empty;
        while(true) {
            foreach (char c in KEY_CHARS) {
                result.Add(prefix + c);
                if(result.Count == amount)
                    return result;
            }
            // The earliest single key becomes a prefix and is removed from the list so that it
            // cannot also be typed alone.
            prefix = result[0];
            result.RemoveAt(0);
        }
    }

    /// <summary>
    /// Keys are given out in the bot's order, so the first turn gets the shortest key.
    /// </summary>
    private void CreateHints() {
        var botExecutor = App.BotManager.BoardBot;
        if (botExecutor == null)
            return;
        var bestTurns = botExecutor.FindBestTurns().ToList();
        var keys = GenerateKeys(bestTurns.Count);
        for(int i = 0; i < bestTurns.Count; i++) {
            var turn = bestTurns[i];
            // The first hint is red; the rest run from yellow towards blue by (i + 1) / count, so
            // with 4 turns i = 1 sits halfway and i = 3 is fully blue.
            var color = i == 0 ? Color.red : Color.Lerp(Color.yellow, Color.blue, (i + 1f) / bestTurns.Count);

            var cell = turn.Cell;
            var match = turn.Match.Source;
            
            var go = Instantiate(hintPrefab);
            // The midpoint of the two cells is in board-local space and is then turned into world
            // space.
            var pos = (cell.Position + match.Position) / 2;
            var worldPos = Board.transform.TransformPoint(pos);

            go.GetComponent<Image>().color = color;
            // It is parented before its world position is set, so the position is not lost to the
            // new parent.
            go.transform.SetParent(this.transform, false);
            go.transform.position = worldPos;

            // Pops in from zero; SetUpdate(true) keeps these tweens running whatever
            // Time.timeScale is.
            go.transform.DOScale(Vector3.zero, 0.1f).SetUpdate(true).From();

            var hint = new Hint(go, keys[i], turn);
            hints.Add(hint);
        }
    }

    /// <summary>
    /// Shrinks and then destroys each hint. The list is emptied at once, so Update sees no hints in
    /// the same frame that this runs.
    /// </summary>
    private void Clear() {
        foreach (var hint in hints) {
            // Each loop pass has its own hint variable, so every callback destroys its own object.
            hint.GameObject.transform.DOScale(Vector3.zero, 0.1f).SetUpdate(true).OnComplete(() => {
                Destroy(hint.GameObject);
            });
        }
        hints.Clear();
    }

    private List<Hint> hints = new List<Hint>();

    /// <summary>
    /// A typed key hint: the typed letters turn white, and once a key is missed the whole hint
    /// stays white and can no longer be matched.
    /// </summary>
    private class Hint {
        private readonly TMP_Text text;
        public readonly GameObject GameObject;
        public Turn Turn;
        public readonly string Key;
        /// <summary>
        /// Number of letters matched so far.
        /// </summary>
        private int index;
        private bool missed;

        public Hint(GameObject go, string key, Turn turn) {
            GameObject = go;
            text = go.transform.Find("text").GetComponent<TMP_Text>();
            go.name = "Hint " + key;
            Key = key;
            Turn = turn;
            UpdateText();
        }

        private void UpdateText() {
            var ups = Key.ToUpper();
            // For key "as" after typing 'a' this shows "A" in white and "S" in black.
            text.text = string.Format("<color=\"white\">{0}</color><color=\"black\">{1}</color>", missed ? ups : ups.Substring(0, index), missed ? string.Empty : ups.Substring(index, Key.Length - index));
        }

        /// <summary>
        /// Returns true once every letter has matched; a wrong letter ends the hint for good.
        /// </summary>
        public bool TryMatch(char input) {
            if(missed)
                return false;
            if(index >= Key.Length)
                return true;
            if(Key[index] == input) {
                index++;
            } else {
                missed = true;
            }
            UpdateText();
            return index >= Key.Length;
        }
    }
    /// <summary>
    /// Every hint sees each pressed letter, so hints that share a letter at the same position move
    /// forward together.
    /// </summary>
    private void DetectInput() {
        char[] chars = KEY_CHARS.ToCharArray();
        foreach (var c in chars) {
            if(Input.GetKeyDown(c.ToString())) {
                // Iterates over a copy because a match removes hints from the list.
                foreach (var hint in hints.ToList()) {
                    if(hint.TryMatch(c)) {
                        var turn = hint.Turn;
                        var cell = turn.Cell;
                        var source = turn.Match.Source;
                        // When the move's cell is its own source, the solid is activated;
                        // otherwise the two cells are swiped.
                        if(cell == source) {
                            cell.Solid.Activate();
                        } else {
                            Board.DoSwipe(cell, source);
                        }
                        // The matched hint is removed first, so Clear below does not shrink it
                        // over its punch animation.
                        hints.Remove(hint);
                        hint.GameObject.transform.DOPunchScale(Vector3.one * 3, 0.3f, 10).SetUpdate(true).OnComplete(() => {
                            Destroy(hint.GameObject);
                        });

                        // The other hints are cleared, and the break stops scanning for this key.
                        Clear();
                        break;
                    }
                }
            }
        }
    }
}
