/*
 * Runs a level editor on top of the game: it loads the "Main" scene additively, switches off the
 * map, server, preloader and tutorial, and sets up only after App.OnStart fires. The editor keeps
 * a list of EditorBoard objects in data.boards, and data.currentBoard (the board property) marks
 * the one every edit, rebuild and popup works on. SwitchBoards, AddBoard and DeleteField change
 * which board is current and animate the change with DOTween around data.boardPos. CreateLevelInfo
 * and CreateBoardInfo turn the boards into a LevelInfo for saving, playing, sending and bot runs.
 * LoadFrom rebuilds the boards from a file, and popups share one pending close callback through
 * LockScreen and UnlockScreen.
 */
using RotaryHeart.Lib.SerializableDictionary;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SFB;
using UnityEngine.SceneManagement;
using System.Text.RegularExpressions;
using UnityEngine.EventSystems;
using DG.Tweening;

namespace EditorScene
{
    public class EditorController : MonoBehaviour
    {
        /// <summary>
        /// Groups of Inspector references: the editor UI, the popup prefabs, and the editor state.
        /// </summary>
        public View view;
        public AddictionalCellSettings addictionalCellSettings;
        /// <summary>
        /// Holds every board, the current board, the palette and the active brush
        /// (currentCellData).
        /// </summary>
        public Data data;

        #region что-то сложное
        /// <summary>
        /// Alias for data.currentBoard; assigning it changes which board every other method reads
        /// and rebuilds.
        /// </summary>
        public EditorBoard board { get => data.currentBoard; set => data.currentBoard = value; }

        private float firstCellPosition;
        /// <summary>
        /// Pixel step per grid index for a new cell's starting local position, e.g. x = 2, y = 3
        /// gives (160, -240), before the board's GridLayoutGroup lays the cell out.
        /// </summary>
        private const int CELL_SIZE = 80;
        private int currentHeight;
        private int startHeight;
        /// <summary>
        /// Backing field for IsShowAreas.
        /// </summary>
        private bool m_IsShowAreas;

        private Telegram telegram;
        /// <summary>
        /// Taken from this GameObject in Start; ClearField and the W hotkey use it, so both depend
        /// on Start having run.
        /// </summary>
        private EditorWindLayer windLayer;
        /// <summary>
        /// The single pending close callback; LockScreen stores it and UnlockScreen runs and clears
        /// it, so only one popup's callback is held at a time.
        /// </summary>
        private Action onClose;

        /// <summary>
        /// Shows or hides area objects only on the current board's cells; areas on other boards
        /// keep whatever state they had.
        /// </summary>
        public bool IsShowAreas
        {
            get { return m_IsShowAreas; }
            set
            {
                m_IsShowAreas = value;
                foreach (var area in board.cells)
                {
                    if (area.Area)
                    {
                        area.Area.gameObject.SetActive(m_IsShowAreas);
                    }
                }
            }
        }

        private void Awake()
        {
            // Initializes DOTween with safe mode on (second argument), which matters here because
            // boards are moved, scaled and destroyed while tweens may still target them.
            DG.Tweening.DOTween.Init(null, true);

        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            Debug.Log("The cursor entered the selectable UI element.");
        }

        /// <summary>
        /// Runs as a coroutine: it waits for the additive "Main" load to finish, sets the config
        /// flags, and defers all board and button setup to the App.OnStart handler.
        /// </summary>
        IEnumerator Start()
        {
            windLayer = GetComponent<EditorWindLayer>();
            yield return UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("Main", LoadSceneMode.Additive);

            App.Config.NoMap = true;
            App.Config.NoServer = true;
            App.Config.NoPreloader = true;
            App.Config.NoTutorial = true;

            App.OnStart += () =>
            {
                // Hides the first child of the TriggerManager; any exception, such as no
                // TriggerManager being found, is swallowed so the rest of setup still runs.
                try
                {
                    FindObjectOfType<TriggerManager>().transform.GetChild(0).gameObject.SetActive(false);
                }
                catch
                {
                    // ignored
                }
                App.MapManager.CloseMap();
                // Init has to come before the next lines, because it creates the current board
                // whose position becomes data.boardPos.
                Init();
                telegram = FindObjectOfType<Telegram>();

                // Captured once; every board move, slide and snap is measured from this position.
                data.boardPos = board.gameObject.transform.position;

                // Each palette entry, when clicked, becomes the brush as a clone, so later changes
                // to the brush's type or counter (CreateField resets them) leave the palette entry
                // unchanged. All entries are dimmed to 80% grey, the chosen one goes white, and
                // the cursor shows its sprite.
                this.data.cellDataView.ForEach(delegate (CellData item)
                {
                    item.button.onClick.AddListener(delegate ()
                    {
                        this.data.currentCellData = item.Clone();
                        this.data.cellDataView.ForEach(delegate (CellData x)
                        {
                            x.image.color = new Color(0.8f, 0.8f, 0.8f, 0.8f);
                        });
                        item.image.color = Color.white;
                        this.view.currentCursor.sprite = item.image.sprite;
                    });
                });

                // Accept rebuilds the current board in place from the size fields; it doesn't add
                // a board.
                this.view.btnAcceptField.onClick.AddListener(new UnityEngine.Events.UnityAction(CreateField));
                this.view.btnDel.onClick.AddListener(new UnityEngine.Events.UnityAction(DeleteField));
                this.view.btnSave.onClick.AddListener(delegate ()
                {
                    SaveToFile();
                }
                );
                this.view.btnLoad.onClick.AddListener(new UnityEngine.Events.UnityAction(Load));
                this.view.btnPlay.onClick.AddListener(delegate ()
                {
                    Play();
                }
                );
                this.view.btnTelegram.onClick.AddListener(new UnityEngine.Events.UnityAction(SendLevelToTelegram));
                this.view.btnWeights.onClick.AddListener(new UnityEngine.Events.UnityAction(OpenWeightsSettings));
                this.view.btnTargets.onClick.AddListener(new UnityEngine.Events.UnityAction(OpenTargetsSettings));
                this.view.btnSeeds.onClick.AddListener(new UnityEngine.Events.UnityAction(OpenSeedsSettings));
                this.view.btnBot.onClick.AddListener(new UnityEngine.Events.UnityAction(OpenBotSettings));
                this.view.btnAreas.onValueChanged.AddListener(ShowAreas);
                // The playlist panel reports a chosen level path, which LoadFrom turns into
                // boards.
                view.playlistPanel.onLevelLoad += LoadFrom;
                this.view.btnNextBoard.onClick.AddListener(delegate ()
                {
                    SwitchBoards(true);
                });
                this.view.btnFixBoard.onClick.AddListener(delegate ()
                {
                    FixBoardPos();
                });
                this.view.btnPrevBoard.onClick.AddListener(delegate ()
                {
                    SwitchBoards(false);
                });
            };
        }

        /// <summary>
        /// Keyboard shortcuts for the editor: W wind layer, Escape and Z play or exit, Q and E
        /// board switching, S save dialog, A and D previous and next playlist level.
        /// </summary>
        private void Update()
        {

            if (Input.GetKeyDown(KeyCode.W))
            {
                windLayer.Toggle(board);
            }

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // Escape only exits while the "Main" scene is loaded.
                if (SceneManager.GetSceneByName("Main").isLoaded)
                {
                    Exit();
                }
            }

            // Видимо как-то глючат ScrollRect и нам их их приходится управлять вручную
            if (Input.GetMouseButtonUp(0))
            {
                view.ScrollRect.enabled = true;
            }



            if (Input.GetKeyDown(KeyCode.Z))
            {
                // An empty App.LevelManager.Boards means no level is running, so Z starts one;
                // otherwise Z returns to the editor.
                if (App.LevelManager.Boards.Count == 0)
                {
                    Play();
                }
                else
                {
                    Exit();
                }
            }

            // Q moves to the next board and creates a new one past the last; E moves back.
            if (Input.GetKeyDown(KeyCode.Q))
            {
                SwitchBoards(true);
            }

            if (Input.GetKeyDown(KeyCode.E))
            {
                SwitchBoards(false);
            }

            if (Input.GetKeyDown(KeyCode.S))
            {
                SaveToFile();
            }

            if (Input.GetKeyDown(KeyCode.A))
            {
                view.playlistPanel.TryLoadPrevious();
            }

            if (Input.GetKeyDown(KeyCode.D))
            {
                view.playlistPanel.TryLoadNext();
            }
        }

        /// <summary>
        /// Draws cyan lines between portals on the current board whose counters are negatives of
        /// each other, e.g. counter 3 pairs with counter -3. Each pair is drawn once from each
        /// side, and a portal with counter 0 matches itself.
        /// </summary>
        private void OnDrawGizmos()
        {
            board.cells.ForEach(cell =>
            {
                var portal = cell.items.Find(x => x.type == BoardObjectType.Portal);
                if (portal != null)
                {
                    board.cells.ForEach(otherCell =>
                    {
                        if (otherCell.items.Find(x => x.type == BoardObjectType.Portal && x.counter == -portal.counter) != null)
                        {
                            Gizmos.color = Color.cyan;
                            Gizmos.DrawLine(cell.transform.position, otherCell.transform.position);
                        }
                    });
                }
            });
        }
        #endregion
        /// <summary>
        /// Creates the first board and fills it; CreateField then reads width and height from the
        /// UI fields, so those fields decide the size rather than data.width and data.heigth.
        /// </summary>
        private void Init()
        {
            AddBoard(data.width, data.heigth);
            CreateField();
        }

        /// <summary>
        /// Instantiates the board prefab under the ScrollRect's first child, adds it to data.boards
        /// and makes it current, so a following CreateField or CreateFieldEmpty fills this new
        /// board. The layout is rebuilt at once so its size is valid before cells are added.
        /// </summary>
        private void AddBoard(int width, int height)
        {
            var boardObject = Instantiate(data.boardPrefab, Vector3.zero, Quaternion.identity, view.ScrollRect.transform.GetChild(0));
            var rectBoard = boardObject.GetComponent<RectTransform>();
            rectBoard.SetAnchor(AnchorPresets.MiddleCenter, 0, 0);

            var editorBoard = new EditorBoard();
            editorBoard.width = width;
            editorBoard.width = height;
            editorBoard.gameObject = boardObject;

            data.boards.Add(editorBoard);
            data.currentBoard = editorBoard;
            currentHeight = editorBoard.heigth;
            startHeight = currentHeight;

            var gridLayoutGroup = this.board.gameObject.GetComponent<GridLayoutGroup>();
            gridLayoutGroup.padding.top = 0;
            LayoutRebuilder.ForceRebuildLayoutImmediate(gridLayoutGroup.GetComponent<RectTransform>());
        }
        /// <summary>
        /// Slides boards sideways by 1000 units with a 0.5 s tween, shrinking the outgoing board to
        /// 0.2 scale while the incoming one moves to data.boardPos at full scale. Going next from
        /// the last board creates and fills a new board; going back from the first only shakes it.
        /// The counter text is 1-based, e.g. index 1 of 3 shows "2/3".
        /// </summary>
        private void SwitchBoards(bool next)
        {
            var offset = new Vector2(1000, 0);
            var duration = 0.5f;
            var scale = 0.2f;
            var index = data.boards.IndexOf(board);
            var last = index == data.boards.Count - 1;
            var first = index == 0;

            if (next)
            {
                if (last)
                {

                    // Each tween is preceded by Kill on the same transform so quick repeated
                    // presses don't stack competing tweens.
                    DG.Tweening.DOTween.Kill(board.gameObject.transform);
                    board.gameObject.transform.DOMove(data.boardPos - offset, duration);
                    board.gameObject.transform.DOScale(Vector3.one * scale, duration);

                    AddBoard(data.width, data.heigth);
                    var newBoard = this.board;

                    newBoard.gameObject.transform.position = data.boardPos;
                    newBoard.gameObject.transform.localScale = Vector3.one;
                    DG.Tweening.DOTween.Kill(newBoard.gameObject.transform);
                    // From() animates the new board from boardPos + offset and 0.2 scale to the
                    // values just set, so it enters from the right.
                    newBoard.gameObject.transform.DOMove(data.boardPos + offset, duration).From();
                    newBoard.gameObject.transform.DOScale(scale, duration).From();
                    // Fills the freshly added board with default weights, cells and the generator
                    // row.
                    CreateField();
                }
                else
                {
                    var newBoard = data.boards[index+1];
                    var oldBoard = data.boards[index];


                    DG.Tweening.DOTween.Kill(newBoard.gameObject.transform);
                    newBoard.gameObject.transform.DOMove(data.boardPos, duration);
                    newBoard.gameObject.transform.DOScale(Vector3.one, duration);

                    DG.Tweening.DOTween.Kill(oldBoard.gameObject.transform);
                    oldBoard.gameObject.transform.DOMove(data.boardPos - offset, duration);
                    oldBoard.gameObject.transform.DOScale(scale, duration);
                    // The current board changes only after both tweens are set up on the boards
                    // captured above.
                    this.board = newBoard;
                }
            }
            else
            {

                if (!first)
                {
                    var newBoard = data.boards[index - 1];
                    var oldBoard = data.boards[index];


                    DG.Tweening.DOTween.Kill(newBoard.gameObject.transform);
                    newBoard.gameObject.transform.DOMove(data.boardPos, duration);
                    newBoard.gameObject.transform.DOScale(Vector3.one, duration);

                    DG.Tweening.DOTween.Kill(oldBoard.gameObject.transform);
                    oldBoard.gameObject.transform.DOMove(data.boardPos + offset, duration);
                    oldBoard.gameObject.transform.DOScale(scale, duration);

                    this.board = newBoard;
                }
                else
                {
                    var bCurrent = data.boards[index];

                    // The exact-position check means a board still mid-tween gets no shake.
                    if (bCurrent.gameObject.transform.position == (Vector3)data.boardPos)
                    {
                        DG.Tweening.DOTween.Kill(bCurrent.gameObject.transform);
                        // Shakes 50 units on x for a quarter second with vibrato 5, elasticity 1
                        // and snapping, then snaps the board back to data.boardPos when done.
                        bCurrent.gameObject.transform.DOPunchPosition(new Vector2(50, 0), duration / 2, 5, 1, true).OnComplete(() => bCurrent.gameObject.transform.position = data.boardPos);
                    }


                }

            }
            // Recomputed because the current board may have changed above.
            index = data.boards.IndexOf(board);
            view.boardText.text = index + 1 + "/" + data.boards.Count;
        }
        /// <summary>
        /// Snaps the current board to data.boardPos at once, with no tween.
        /// </summary>
        private void FixBoardPos()
        {
            board.gameObject.transform.position = data.boardPos;
        }

        /// <summary>
        /// int.Parse throws on empty or non-numeric text; callers don't catch it, so an invalid
        /// size field stops CreateField before anything is cleared.
        /// </summary>
        void GetFieldSizeFromUI()
        {
            board.width = int.Parse(view.widthText.text);
            board.heigth = int.Parse(view.heigthText.text);
        }

        /// <summary>
        /// Rebuilds the current board from the UI size: it clears cells and wind, resets weights to
        /// five Chip entries (counters 0 to 4, amount 100), resets the brush to Chip with counter
        /// -1, and adds width × (height + 1) cells column by column. The extra row y == heigth
        /// holds generators, e.g. 9×9 gives 90 cells, ten of them generators. Targets are kept.
        /// </summary>
        void CreateField()
        {
            GetFieldSizeFromUI();
            ClearField();
            board.weights.Clear();

            for (int i = 0; i < 5; i++)
                board.weights.Add(new EditorAdditionalItem { type = BoardObjectType.Chip, counter = i, amount = 100 });

            data.currentCellData.type = BoardObjectType.Chip;
            data.currentCellData.counter = -1;

            for (int x = 0; x < board.width; x++)
            {
                for (int y = 0; y < board.heigth + 1; y++)
                {
                    var cell = AddCell(x, y);
                    board.cells.Add(cell);
                    if (y == board.heigth)
                    {
                        cell.UpdateViewSecond(BoardObjectType.Generator, 0, true);
                    }
                }
            }
        }
        /// <summary>
        /// Like CreateField, but explicit positive sizes win over the UI fields, weights aren't
        /// reset, no generator row is marked, and the brush becomes Floor with counter -1; LoadFrom
        /// uses it before placing saved objects.
        /// </summary>
        void CreateFieldEmpty(int w = 0, int h = 0)
        {
            if (w <= 0 || h <= 0)
            {
                GetFieldSizeFromUI();
            }
            else
            {
                board.width = w;
                board.heigth = h;
            }
            ClearField();
            data.currentCellData.type = BoardObjectType.Floor;
            data.currentCellData.counter = -1;

            for (int x = 0; x < board.width; x++)
            {
                for (int y = 0; y < board.heigth + 1; y++)
                {
                    var cell = AddCell(x, y);
                    board.cells.Add(cell);
                }
            }
        }
        /// <summary>
        /// Resets only the current board's cells, wind data, wind layer and portal count; its
        /// weights and targets stay.
        /// </summary>
        void ClearField()
        {
            foreach (var cell in board.cells)
                Destroy(cell.gameObject);

            board.cells.Clear();



            board.wind.Clear();
            windLayer.Clear();


            board.portalCount = 0;
        }
        /// <summary>
        /// Destroys every board's GameObject and empties the list; data.currentBoard still refers
        /// to a destroyed board until the next AddBoard, which LoadFrom calls right after.
        /// </summary>
        void ClearAll()
        {
            for (int i = 0; i < data.boards.Count; i++)
            {
                Destroy(data.boards[i].gameObject);
            }


            data.boards.Clear();
        }

        /// <summary>
        /// With one board left it's refilled instead of removed, so the list never becomes empty.
        /// Otherwise the current board shrinks to zero and is destroyed when the tween finishes,
        /// and the last board in the list becomes current, e.g. deleting board 2 of 4 leaves three
        /// boards and shows "3/3".
        /// </summary>
        void DeleteField()
        {
            var duration = 0.5f;
            var scale = 0.2f;

            if (data.boards.Count == 1)
            {
                CreateField();
                return;
            }

            var go = board.gameObject;

            go.gameObject.transform.DOScale(0, duration).OnComplete(() => Destroy(go));
            data.boards.Remove(board);


            board = data.boards.Last();
            board.gameObject.transform.position = data.boardPos;
            board.gameObject.transform.localScale = Vector3.one;
            DG.Tweening.DOTween.Kill(board.gameObject.transform);


            // The move starts and ends at boardPos, so only the scale visibly animates, growing
            // from 0.2 to 1.
            board.gameObject.transform.DOMove(data.boardPos, duration).From();
            board.gameObject.transform.DOScale(scale, duration).From();
            view.boardText.text = data.boards.IndexOf(board) + 1 + "/" + data.boards.Count;

        }

        /// <summary>
        /// Creates one cell and, on every call, resizes the grid: the column count equals the board
        /// width, and the cell size is 600/width by 600/min(height + 1, 10) using integer division.
        /// For example width 9 and height 9 give 66×60. Height 14 gives 60-pixel rows and a
        /// 900-pixel board, taller than 600, so the ScrollRect content grows to match and scrolls.
        /// </summary>
        EditorCell AddCell(int x, int y)
        {
            GridLayoutGroup grid = board.gameObject.GetComponent<GridLayoutGroup>();
            grid.constraintCount = board.width;
            grid.cellSize = new Vector2(600 / board.width, 600 / Mathf.Min(board.heigth + 1, 10));

            this.board.gameObject.GetComponent<RectTransform>().sizeDelta = ((Vector3)this.board.gameObject.GetComponent<RectTransform>().sizeDelta).WithNewY((this.board.heigth + 1) * grid.cellSize.y);
            // Scrolls back to the top each time the content size changes.
            view.ScrollRect.verticalNormalizedPosition = 1;
            view.ScrollRect.transform.GetChild(0).GetComponent<RectTransform>().sizeDelta = grid.GetComponent<RectTransform>().sizeDelta;

            // Each cell is built at runtime: an Image with the cell sprite at native size, an
            // EditorCell that knows its coordinates and this editor, and a Button that forwards
            // clicks to the cell.
            var go = new GameObject("Cell");
            go.transform.SetParent(board.gameObject.transform, false);

            var image = go.AddComponent<Image>();
            image.sprite = data.spriteCell;
            image.SetNativeSize();
            go.transform.localPosition = Vector2.zero + new Vector2(x * CELL_SIZE, -y * CELL_SIZE);

            var cell = go.AddComponent<EditorCell>();
            cell.x = x;
            cell.y = y;
            cell.editor = this;
            cell.UpdateView();

            var btn = go.AddComponent<Button>();
            btn.onClick.AddListener(delegate ()
            {
                cell.Click();

            });
            return cell;
        }


        /// <summary>
        /// Builds the level from the turns field (int.Parse throws on invalid text), the seeds and
        /// one BoardInfo per board in list order. The seeds entry is the same list object as
        /// data.seeds.
        /// </summary>
        LevelInfo CreateLevelInfo()
        {
            var levelInfo = new LevelInfo();
            levelInfo.turns = int.Parse(view.turnsText.text);
            levelInfo.boards = new List<BoardInfo>();
            levelInfo.seeds = this.data.seeds;
            foreach (var b in data.boards)
            {
                var boardInfo = CreateBoardInfo(b);

                levelInfo.boards.Add(boardInfo);
            }
            return levelInfo;
        }
        /// <summary>
        /// Converts one board: its size, weights and targets, areas ordered by Area.Index, and one
        /// object entry for each non-blank item. Floor entries come only from SetFloor and are
        /// added once per coordinate.
        /// </summary>
        private BoardInfo CreateBoardInfo(EditorBoard b)
        {
            var boardInfo = new BoardInfo();
            boardInfo.width = b.width;
            boardInfo.height = b.heigth;
            boardInfo.objects = new List<BoardObjectInfo>();
            boardInfo.weights = b.weights.ConvertListToWeights();
            boardInfo.targets = b.targets.ConvertListToTargets();
            boardInfo.areas = new List<BoardArea>();
            foreach (var cell in b.cells.Where(x => x.Area != null).OrderBy(x => x.Area.Index).ToList())
            {
                var r = cell.Area.Rect;
                boardInfo.areas.Add(new BoardArea((int)r.x, (int)r.y, (int)r.width, (int)r.height));
            }
            // Adds one Floor entry for a coordinate unless one is already there; its counter is
            // the wind direction stored for that coordinate, or Bottom when none is.
            void SetFloor(int x, int y)
            {
                bool isPlaced = boardInfo.objects.Any(f => f.type == BoardObjectType.Floor && f.x == x && f.y == y);

                if (!isPlaced)
                {
                    var w = b.wind.Find(wd => wd.Cell.x == x && wd.Cell.y == y);
                    var direction = (int)(w == null ? Cell.Direction.Bottom : w.Direction);

                    boardInfo.objects.Add(new BoardObjectInfo()
                    {
                        x = x,
                        y = y,
                        counter = direction,
                        type = BoardObjectType.Floor
                    });
                }
            }
            foreach (var cell in b.cells)
            {
                foreach (var item in cell.items)
                {
                    // A Floor with counter -1 is a blank cell: it adds nothing by itself.
                    bool isSkip = item.type == BoardObjectType.Floor && item.counter == -1;
                    if (isSkip)
                        continue;

                  

                    // Every item other than a generator, including a non-blank Floor, puts a floor
                    // under its cell.
                    if (item.type != BoardObjectType.Generator)
                    {
                        SetFloor(cell.x, cell.y);
                    }
                    // Apples also floor the cells to the right, below and diagonally, e.g. apples
                    // at (3,4) add floors at (3,4), (4,4), (3,5) and (4,5).
                    if (item.type == BoardObjectType.Apples)
                    {
                        SetFloor(cell.x + 1, cell.y);
                        SetFloor(cell.x, cell.y + 1);
                        SetFloor(cell.x + 1, cell.y + 1);
                    }
                   

                    // Writes the cell's wind direction, or Bottom, into the generator item's own
                    // counter, so saving changes the live editor item as well as the output.
                    if (item.type == BoardObjectType.Generator)
                    {
                        var w = b.wind.Find(wd => wd.Cell == cell);
                        item.counter = (int)(w == null ? Cell.Direction.Bottom : w.Direction);
                    }

                    // Floor items aren't written here; their entry comes from SetFloor and carries
                    // the wind direction instead of the item's own counter.
                    if (item.type != BoardObjectType.Floor)
                    {
                        boardInfo.objects.Add(new BoardObjectInfo()
                        {
                            x = cell.x,
                            y = cell.y,
                            type = item.type,
                            counter = item.counter,
                            weights = cell.weights.ConvertListToWeights(),
                            preset = cell.presets.ConvertListToWeights()
                        });
                    }
                }
            }
            return boardInfo;
        }

        /// <summary>
        /// Opens the save dialog at the last used folder with the level name as the default file
        /// name; a cancelled dialog returns an empty path and nothing is written. The chosen folder
        /// is remembered for next time.
        /// </summary>
        void SaveToFile()
        {
            var path = StandaloneFileBrowser.SaveFilePanel("Save level", lastPath, view.levelNameText.text, "json");
            if (string.IsNullOrEmpty(path))
                return;
            lastPath = System.IO.Path.GetDirectoryName(path);
            System.IO.File.WriteAllText(path, CreateLevelInfo().ToJson());
        }

        /// <summary>
        /// If every target on every board has amount 0, which also holds when there are no targets
        /// at all, a Cloud target with counter 2 and amount 99 is added to the first board of the
        /// returned level. Play and the bot popup use this version.
        /// </summary>
        LevelInfo SaveWithDefaultTargets()
        {
            var levelInfo = CreateLevelInfo();

            if (levelInfo.boards.SelectMany(b => b.targets).All(t => t.amount == 0))
            {
                levelInfo.boards[0].targets.Add(new BoardTarget
                {
                    type = BoardObjectType.Cloud,
                    counter = 2,
                    amount = 99
                });
            }

            return levelInfo;
        }

        /// <summary>
        /// The playlist panel picks the file and reports back through onLevelLoad, which runs
        /// LoadFrom.
        /// </summary>
        void Load()
        {
            view.playlistPanel.LoadLevels(true);
        }
        /// <summary>
        /// Replaces every board with the boards of a level file. The path is converted to a local
        /// path first, the name field gets the part matched by the pattern at the end of the path,
        /// and the turns field gets the level's turns.
        /// </summary>
        private void LoadFrom(string levelPath)
        {
            levelPath = new Uri(levelPath).LocalPath;

            Debug.Log("LOAD TO " + levelPath);
            var levelInfo = LevelInfo.LoadFromFile(levelPath);
            Regex regex = new Regex("([a-zA-Z\\d]*.[a-zA-Z]*)$");


            view.levelNameText.text = regex.Match(levelPath).ToString();

            view.turnsText.text = levelInfo.turns.ToString();

            ClearAll();

            foreach (var b in levelInfo.boards)
            {
                // Each saved board becomes a new current board filled with blank cells of the
                // saved size, and the size fields are updated so a later CreateField keeps that
                // size.
                AddBoard(b.width, b.height);
                CreateFieldEmpty(b.width, b.height);

                view.widthText.text = b.width.ToString();
                view.heigthText.text = b.height.ToString();

                // The first pass clears every listed cell and loads its weights and presets;
                // objects are placed only in the second pass. Saved files list a Floor and an item
                // at the same coordinate, so clearing and placing in one pass would wipe entries
                // placed earlier.
                foreach (var o in b.objects)
                {
                    var cell = board.cells.Find(c => c.x == o.x && c.y == o.y);
                    if(cell == null)
                    {
                        Debug.LogFormat("Can't find cell {0}x{1} board was created with {2}x{3}", o.x, o.y, b.width, b.height);
                    }

                    cell.ClearAllBlocksExcept();

                    foreach (var w in o.weights)
                    {
                        // The saved weight value goes into the editor item's amount.
                        cell.weights.Add(new EditorAdditionalItem
                        {
                            type = w.type,
                            counter = w.counter,
                            amount = w.weight,
                            limit = w.limit
                        });
                    }
                    foreach (var w in o.preset)
                    {
                        cell.presets.Add(new EditorAdditionalItem
                        {
                            type = w.type,
                            counter = w.counter,
                            amount = w.weight,
                            limit = w.limit
                        });
                    }
                }
                foreach (var o in b.objects)
                {
                    var cell = board.cells.Find(c => c.x == o.x && c.y == o.y);
                    // Blank floors (counter -1) are skipped, as CreateBoardInfo never treats them
                    // as content.
                    bool isSkip = o.type == BoardObjectType.Floor && o.counter == -1;
                    if (isSkip)
                        continue;
                    cell.UpdateViewSecond(o.type, o.counter, false);
                }
                board.weights.Clear();
                foreach (var w in b.weights)
                {
                    board.weights.Add(new EditorAdditionalItem
                    {
                        type = w.type,
                        counter = w.counter,
                        amount = w.weight,
                        limit = w.limit
                    });
                }

                board.targets.Clear();
                foreach (var t in b.targets)
                {
                    board.targets.Add(new EditorAdditionalItem
                    {
                        type = t.type,
                        counter = t.counter,
                        amount = t.amount
                    });
                }

                // Areas are recreated at the cell matching each rect's x and y, take their list
                // position as Index, and start hidden and not editable.
                for (var index = 0; index < b.areas.Count; index++)
                {
                    var item = b.areas[index];
                    var cell = board.cells.Find(x => x.x == item.x && x.y == item.y);
                    cell.AddArea();
                    cell.Area.Rect = item;
                    cell.Area.IsEditableState = false;
                    cell.Area.Index = index;
                    cell.Area.gameObject.SetActive(false);
                }

            }
            // The last loaded board is current, so stepping back once per board walks to the first
            // board; the final step lands on the first board and only shakes it if it's at rest.
            for (int i = 0; i < levelInfo.boards.Count; i++)
            {
                SwitchBoards(false);
            }
            // ToList gives the editor its own list of the loaded seeds.
            data.seeds = levelInfo.seeds.ToList();
            // Resets all input axes and buttons, so for the next frame every key and button reads
            // as not pressed.
            Input.ResetInputAxes();
            FixBoardPos();
        }

        /// <summary>
        /// Starts the level, with a seed if one is given. The 10x toggle wins over 50x, and with
        /// neither on the speed is 1.
        /// </summary>
        void Play(int? seed = null)
        {
            var options = seed != null ? new OpenLevelOptions(seed) : new OpenLevelOptions();
            float timeScale = view.btnTime10x.isOn ? 10 : view.btnTime50x.isOn ? 50 : 1;
              options.FastUI = this.view.btnFastUI.isOn;
            Play(options, timeScale);
        }

        /// <summary>
        /// Hides the editor canvas while the level runs; Exit shows it again.
        /// </summary>
        void Play(OpenLevelOptions options, float timeScale)
        {
            var info = SaveWithDefaultTargets();
            view.canvas.gameObject.SetActive(false);
            App.OpenLevel(info, options);
            Time.timeScale = timeScale;
        }

        /// <summary>
        /// Returns to the editor: it restores normal time, hides the running level, closes the
        /// topmost popup if there is one, shows the canvas, and copies the running level's turn
        /// count back into the turns field.
        /// </summary>
        void Exit()
        {
            Time.timeScale = 1;
            App.LevelManager.Hide();

            if (App.UI.GetTopmostPopup() != null)
            {
                App.UI.GetTopmostPopup().Close();
            }

            view.canvas.gameObject.SetActive(true);
            view.turnsText.text = FindObjectOfType<LevelManager>().Info.turns.ToString();
        }

        /// <summary>
        /// Stored in PlayerPrefs under "LastPath"; empty until a file has been saved.
        /// </summary>
        string lastPath
        {
            get
            {
                return PlayerPrefs.GetString("LastPath", string.Empty);
            }
            set
            {
                PlayerPrefs.SetString("LastPath", value);
            }
        }

        /// <summary>
        /// Serializes the level with Unity's JsonUtility, not LevelInfo.ToJson, and sends the UTF-8
        /// bytes as "level.txt" with an empty caption argument.
        /// </summary>
        private void SendLevelToTelegram()
        {
            var levelInfo = CreateLevelInfo();
            string json = JsonUtility.ToJson(levelInfo);
            telegram.SendFile(Encoding.UTF8.GetBytes(json), string.Empty, "level.txt");
        }

        /// <summary>
        /// The bot popup gets the level with default targets. On confirm it stores the bot config,
        /// hides the canvas, sets runId to "test", subscribes a one-time finish handler and starts
        /// the run. It then unlocks the screen, which destroys the popup, since no close callback
        /// is given.
        /// </summary>
        private void OpenBotSettings()
        {
            this.OpenSettings<EditorBotPopup>(
                addictionalCellSettings.botPrefab,
                botPopup => botPopup.Init(
                    SaveWithDefaultTargets(),
                    botConfig =>
                    {
                        App.Config.BotManagerConfig = botConfig;
                        view.canvas.gameObject.SetActive(false);

                        botConfig.runId = "test";

                        // Declared as null first so the lambda can refer to itself when
                        // unsubscribing after one run.
                        Action botFinisher = null;
                        botFinisher = () =>
                        { 
                            Exit();
                            OpenBotResults(botConfig.runId);
                            App.OnBotRunFinished -= botFinisher;
                        };
                        App.OnBotRunFinished += botFinisher;

                        App.BotManager.StartRun();

                        UnlockScreen();
                    }),
                null);
        }

        private void OpenBotResults(string runId)
        {
            this.OpenSettings<EditorBotResultsPopup>(
                addictionalCellSettings.botResultsPrefab,
                botResultsPopup => botResultsPopup.Init(runId),
                null);
        }

        /// <summary>
        /// Seeds are read back from the popup both when playing a seed and when the popup closes.
        /// </summary>
        private void OpenSeedsSettings()
        {
            this.OpenSettings<EditorSeedsPopup>(
                addictionalCellSettings.seedsPrefab,
                seedPopup => seedPopup.Init(
                    this.data.seeds,
                    seed =>
                    {
                        this.data.seeds = seedPopup.GetSeeds();
                       
                        Play(seed);
                    }),
                seedPopup => 
                {
                    this.data.seeds = seedPopup.GetSeeds();
                });
        }

        /// <summary>
        /// Edits the current board's weights, passing a function that returns 100 for every item;
        /// closing the popup replaces the board's list with the popup's items.
        /// </summary>
        private void OpenWeightsSettings()
        {
            this.OpenSettings<EditorAddictionalPopup>(
                addictionalCellSettings.wieghtsPrefab,
                ewp => ewp.InitByData(board.weights, null, _ => 100),
                ewp => board.weights = ewp.GetItems());
        }

        /// <summary>
        /// For a target item, the passed function counts cell items of the same type and counter
        /// across every board, e.g. three Cloud 2 items on one board and one on another give 4.
        /// Closing stores the items as the current board's targets.
        /// </summary>
        private void OpenTargetsSettings()
        {
            this.OpenSettings<EditorAddictionalPopup>(
                addictionalCellSettings.targetsPrefab,
                ewp => ewp.InitByData(board.targets,
                                      null,
                                      item => data.boards
                                                    .Aggregate(0, (sum, b) => sum + b
                                                                                         .cells
                                                                                         .Aggregate(0, (cSum, cell) => cSum + cell
                                                                                                                               .items
                                                                                                                               .Count(i => i.type == item.type && i.counter == item.counter)))),
                ewp => board.targets = ewp.GetItems());
        }

        /// <summary>
        /// Instantiates a popup prefab under the main panel, fetches its T component and
        /// initializes it, then locks the screen. When the screen is unlocked, onClose (if given)
        /// runs before the popup object is destroyed.
        /// </summary>
        private void OpenSettings<T>(GameObject prefab, Action<T> init, Action<T> onClose)
        {
            var popupObject = UnityEngine.Object.Instantiate(prefab);
            popupObject.transform.SetParent(view.mainPanel.transform, false);
            var popup = popupObject.GetComponent<T>();
            init(popup);

            LockScreen(() =>
            {
                onClose?.Invoke(popup);
                UnityEngine.Object.Destroy(popupObject);
            });
        }

        /// <summary>
        /// When areas are turned on and the current board has none, rectangles are computed from a
        /// freshly built BoardInfo, and an area is added at the cell matching each rect's x and y.
        /// Building that BoardInfo also rewrites generator counters, as CreateBoardInfo does.
        /// </summary>
        private void ShowAreas(bool value)
        {
            IsShowAreas = value;

            if (IsShowAreas)
            {
                var b = CreateBoardInfo(board);
                if (board.cells.Where(x => x.Area != null).Count() == 0)
                {
                    var r = b.GetRects();
                    for (int i = 0; i < r.Length; i++)
                    {
                        var area = r[i];
                        Debug.Log(area);
                        var cell = board.cells.Find(x => x.x == area.x && x.y == area.y);
                        cell.AddArea();
                        cell.Area.Rect = area;
                        cell.Area.IsEditableState = false;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the palette from every BoardEditorObject found in the loaded scenes, in the
        /// order Unity returns them.
        /// </summary>
        public void FillCellData()
        {
            this.data.cellDataView.Clear();
            var editorObjects = FindObjectsOfType<BoardEditorObject>();
            foreach (var item in editorObjects)
            {
                data.cellDataView.Add(item.data);
            }
        }

        #region Data
        /// <summary>
        /// Inspector references to the editor's UI controls.
        /// </summary>
        [Serializable]
        public class View
        {
            [Header("Остальные")]
            public GameObject mainPanel;
            public Button backgroundLock;
            public Canvas canvas;
            public TextMeshProUGUI levelNameText;
            public Image currentCursor;

            public EditorPlaylistPanel playlistPanel;
            [Header("Размер поля")]
            public TMP_InputField widthText;
            public TMP_InputField heigthText;
            public TextMeshProUGUI boardText;

            [Space(5)]
            public TMP_InputField turnsText;
            [Space(5)]
            public Button btnAcceptField; // Создать игровое поле
            public Button btnDel; // Удалить игровое поле
            public Button btnSave; // Сохранить уровень
            public Button btnLoad; // Загрузить уровень
            public Button btnSeeds;
            public Button btnPlay; // Запустить уровень
            public Button btnExit;
            public Button btnPrevBoard; // Предыдущая доска
            public Button btnNextBoard; // Следующая доска
            public Button btnFixBoard; // Фиксация позиции доски
            public Button btnTelegram;

            public Button btnWeights;
            public Button btnTargets;
            public Button btnBot;
            public Toggle btnAreas;

            public Toggle btnTime1x;
            public Toggle btnTime10x;
            public Toggle btnTime50x;
            public Toggle btnFastUI;

            [Space(5)]
            public ScrollRect ScrollRect;
            public Scrollbar Scrollbar;


        }

        /// <summary>
        /// Editor state shared by the methods above.
        /// </summary>
        [Serializable]
        public class Data
        {
            [Space(10)]
            public EditorBoard currentBoard;
            public CellData currentCellData;

            [Space(10)]
            [Header("Вид")]
            public Sprite spriteCell;
            public GameObject boardParent;
            public GameObject boardPrefab;
            public GameObject PrefabArea;
            public Vector2 boardPos;

            [Space(10)]
            [Header("Выставление объектов")]
            public int width = 9;
            public int heigth = 9;
            [Space(10)]
            [Header("Массив бордов")]
            public List<EditorBoard> boards = new List<EditorBoard>();

            [Space(10)]
            [Header("Дата ячеек")]
            public List<CellData> cellDataView = new List<CellData>();

            [Space(10)]
            [Header("Сиды и веса")]
            public List<LevelSeed> seeds = new List<LevelSeed>();
        }

        /// <summary>
        /// Prefabs for the popups opened through OpenSettings.
        /// </summary>
        [Serializable]
        public class AddictionalCellSettings
        {
            [Header("Веса для генератора и поля")]
            public GameObject wieghtsPrefab;
            [Header("Цели уровня")]
            public GameObject targetsPrefab;
            [Header("Зёрна")]
            public GameObject seedsPrefab;
            [Header("Настройки бота")]
            public GameObject botPrefab;
            [Header("Результаты прогона бота")]
            public GameObject botResultsPrefab;
        }

        /// <summary>
        /// State for one board. Its cells include the generator row, so there are width × (heigth +
        /// 1) of them after a rebuild.
        /// </summary>
        [Serializable]
        public class EditorBoard
        {
            public int portalCount = 0;
            public GameObject gameObject;
            public int width = 9;
            public int heigth = 9;

            [HideInInspector]
            public GridLayoutGroup grid { get => gameObject.GetComponent<GridLayoutGroup>(); }

            public List<EditorCell> cells = new List<EditorCell>(); //Клетки поля
            public List<EditorAdditionalItem> weights = new List<EditorAdditionalItem>();
            public List<EditorAdditionalItem> targets = new List<EditorAdditionalItem>();

            public List<EditorWind.Data> wind = new List<EditorWind.Data>(); //Клетки поля с данными
        }

        /// <summary>
        /// A palette entry, and through Clone also the active brush.
        /// </summary>
        [Serializable]
        public class CellData
        {
            [Header("Data")]
            public BoardObjectType type;
            public List<BoardObjectType> incompatibleTypes;

            [Space(10)]
            [Header("View")]
            public GameObject gameObject;
            public Image image;
            public Sprite sprite;
            public Button button;

            /// <summary>
            /// Defaults to 1; CreateField and CreateFieldEmpty set the brush's counter to -1.
            /// </summary>
            public int counter = 1;

            /// <summary>
            /// Shallow copy: the incompatibleTypes list and the view objects are shared with the
            /// source entry.
            /// </summary>
            public CellData(CellData cell)
            {
                type = cell.type;
                counter = cell.counter;
                incompatibleTypes = cell.incompatibleTypes;
                gameObject = cell.gameObject;
                image = cell.image;
                sprite = cell.sprite;
                button = cell.button;
            }

            public CellData(BoardObjectType type)
            {
                this.type = type;
            }

            public override string ToString()
            {
                return $"{type}:{counter}";
            }

            public CellData Clone()
            {
                return new CellData(this);
            }

        }
        #endregion

        /// <summary>
        /// Shows the full-screen background button and stores the callback; clicking the background
        /// runs UnlockScreen.
        /// </summary>
        public void LockScreen(Action onClose)
        {
            this.onClose = onClose;
            view.backgroundLock.gameObject.SetActive(true);
            view.backgroundLock.onClick.AddListener(UnlockScreen);
        }

        /// <summary>
        /// Hides the background, removes its listeners, then runs and clears the stored callback so
        /// a later unlock doesn't run it again.
        /// </summary>
        public void UnlockScreen()
        {
            view.backgroundLock.gameObject.SetActive(false);
            view.backgroundLock.onClick.RemoveAllListeners();

            onClose?.Invoke();
            onClose = null;
        }
    }
}
