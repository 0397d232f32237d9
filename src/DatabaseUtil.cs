/*
 * Rebuilds the in-memory game database in App.Data from several sources: cutscene timelines in the
 * loaded scenes (decor IDs), level JSON assets under Resources, a gzipped JSON archive downloaded
 * over HTTP (conditions, products, ads, offers), and one spreadsheet read through the Google
 * Sheets API (locales, settings, quests and dialogs). RefreshCoroutine is the entry point and runs
 * the selected stages in a fixed order as nested coroutines. Each stage method starts by recording
 * itself and resetting progress in the shared refreshStage and refreshRatio fields. Order matters
 * between sources: offers and the strongbox setting look up products, and ads and offers look up
 * conditions, so those must be parsed first. The quest stage also resets the user's quest and
 * decor progress.
 */
using UnityEngine;
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Unity.IO.Compression;
using UnityEngine.Purchasing;

public static class DatabaseUtil
{
    /// <summary>
    /// Bit flags, so stages combine with OR; Excel groups the three spreadsheet stages and All sets
    /// every bit.
    /// </summary>
    [Flags]
    public enum RefreshStage { None = 0, 
        Decors = 1 << 0, 
        Levels = 1 << 1,
        Static = 1 << 2,
        Locales = 1 << 3,
        Settings = 1 << 4,
        Quests = 1 << 5,

        Excel = Locales | Settings | Quests,

        All = ~0
    }
    /// <summary>
    /// Shared by all stages: the stage now running and its progress fraction, which is reset to 0
    /// whenever a new stage starts.
    /// </summary>
    private static RefreshStage refreshStage;
    private static float refreshRatio;

    public const string LEVEL_FOLDER = "Levels";
    public const string LEVEL_META_FOLDER = "LevelMetas";

    /// <summary>
    /// Stages run in the order Decors, Levels, Static, Excel, whatever order the bits were combined
    /// in. For example, include = Levels | Quests runs RefreshLevels and then RefreshExcel with
    /// only the Quests part enabled.
    /// </summary>
    public static IEnumerator RefreshCoroutine(RefreshStage include)
    {
        if ((include & RefreshStage.Decors) != 0)
        {
            yield return RefreshDecors();
        }

        if ((include & RefreshStage.Levels) != 0)
        {
            yield return RefreshLevels();
        }

        if ((include & RefreshStage.Static) != 0)
        {
            yield return RefreshStatic();
        }

        // Locales, Settings or Quests alone is enough to trigger one spreadsheet download; the
        // full mask is passed on so RefreshExcel can choose which sheets to parse.
        if ((include & RefreshStage.Excel) != 0)
        {
            yield return RefreshExcel(include);
        }
    }

    private static void SetRefreshState(RefreshStage stage)
    {
        refreshStage = stage;
        refreshRatio = 0;
    }

    private static void SetRefreshProgress(float value)
    {
        // Max keeps progress from going backwards within a stage; only SetRefreshState can return
        // it to 0.
        refreshRatio = Mathf.Max(refreshRatio, value);
    }

    /// <summary>
    /// Gathers the RestoreID of every Restore clip on CutsceneActionTrack outputs of every
    /// TimelinePlayableController in the loaded scenes, then replaces App.Data.Decors. The work is
    /// synchronous; yield break only makes it usable as a coroutine.
    /// </summary>
    public static IEnumerator RefreshDecors()
    {
        SetRefreshState(RefreshStage.Decors);
        List<string> rIDs = new List<string>();

        var directors = UnityEngine.Object.FindObjectsOfType<TimelinePlayableController>();

        // Throwing here ends the whole refresh coroutine, so later stages do not run either.
        if(directors.Length == 0)
            throw new Exception("Timelines not found: Add Map scene and retry");

        foreach (var director in directors)
        {
            var tr = director.PlayableDirector.playableAsset;
            foreach (var output in tr.outputs) 
            {
                if (output.sourceObject is CutsceneActionTrack)
                {
                    var track = output.sourceObject as CutsceneActionTrack;
                    foreach (var clip in track.GetClips())
                    {
                        var clipTemplate = (clip.asset as CutsceneActionClip).template;
                        if (clipTemplate.Command == CutsceneActionBehaviour.ComandType.Restore)
                        {
                            rIDs.Add(clipTemplate.RestoreID);
                        }
                    }
                }
            }
        }

        // Repeated restore IDs collapse to one decor, and every "Decor/" occurrence is removed
        // from the ID; for example, "Decor/Tree" becomes "Tree".
        App.Data.Decors = rIDs.Distinct().Select(id => 
        {
            var decor = new Database.Decor();
            decor.ID = id.Replace("Decor/", string.Empty);
            return decor;
        }).ToList();

        yield break;
    }

    public static IEnumerator RefreshLevels()
    {
        SetRefreshState(RefreshStage.Levels);

        // Each TextAsset in Resources/Levels is parsed as LevelInfo JSON, and its name is then
        // overwritten with the asset name.
        App.Data.Levels = Resources.LoadAll<TextAsset>(LEVEL_FOLDER).Select(x => 
        {
            var level = JsonUtility.FromJson<LevelInfo>(x.text);
            level.name = x.name;
            return level;
        }).ToArray();

        yield break;
    }

    /// <summary>
    /// Downloads the whole spreadsheet once, then parses the Locales, Settings and Quests sheets
    /// that the mask selects. GoogleSheet readers return null or 0 for missing cells instead of
    /// throwing.
    /// </summary>
    private static IEnumerator RefreshExcel(RefreshStage include)
    {
        SetRefreshState(RefreshStage.Excel);

       var sheet = new GoogleSheet();

        // After a request error the refresh stops here, so no stage below runs on an empty sheet.
        yield return sheet.Load("YOUR_SPREADSHEET_ID", "YOUR_API_KEY");
        if (sheet.Failed)
            yield break;

        if ((include & RefreshStage.Locales) != 0)
        {
            SetRefreshState(RefreshStage.Locales);

            // Length is 0 when the sheet is missing or the document is empty, and in that case the
            // existing App.Data.Locales is kept.
            int length = sheet.Length("Locales");
            if (length > 0)
            {
                List<Database.Locale> locales = new List<Database.Locale>();

                // Row 0 is a header. Column 0 is the key and columns 1 to 5 hold the translations;
                // rows with an empty key are skipped without a progress update.
                for (int i = 1; i < length; i++)
                {
                    string id = sheet.ReadString("Locales", 0, i);
                    if (!string.IsNullOrEmpty(id))
                    {
                        locales.Add(new Database.Locale 
                        {
                            id = id,
                            ru = sheet.ReadString("Locales", 1, i),
                            en = sheet.ReadString("Locales", 2, i),
                            fr = sheet.ReadString("Locales", 3, i),
                            de = sheet.ReadString("Locales", 4, i),
                            it = sheet.ReadString("Locales", 5, i),
                        });

                        SetRefreshProgress((float)i/length);
                        // Yields one frame on every row index divisible by 10 that has a key. With
                        // 35 rows, the pauses come after rows 10, 20 and 30.
                        if(i%10 == 0)
                            yield return null;
                    }
                }

                App.Data.Locales = locales.ToArray();
                App.Data.LocalesCache = null;
            }
        }

        if ((include & RefreshStage.Settings) != 0)
        {
            RefreshSettings(sheet);
        }
        
        if ((include & RefreshStage.Quests) != 0)
        {
            // Quests and Dialogs are cleared even when the Quests sheet turns out to be empty,
            // unlike Locales, which keeps its old data in that case.
            SetRefreshState(RefreshStage.Quests);

            App.Data.Quests.Clear();
            App.Data.Dialogs.Clear();

            int length = sheet.Length("Quests");
            if (length > 0)
            {
                // Cursors carry across rows: continuation rows add to the current quest, and
                // consecutive Speech rows add to the open begin or end dialog.
                Database.Quest cursorQuest = new Database.Quest();
                DialogInfo cursorDialog = null;
                DialogInfo cursorDialogEnd = null;

                // Data starts at row 2 because rows 0 and 1 are headers. Every row yields a frame,
                // so N rows take about N-2 frames.
                for (int i = 2; i < length; i++)
                {
                    SetRefreshProgress((float)i/length);

                    string id = sheet.ReadString("Quests", 0, i);
                    // A null or empty id means the row belongs to the previous quest. Before any id is
                    // seen, cells go into a throwaway Quest that is never added.
                    if(!string.IsNullOrEmpty(id))
                    {
                        cursorDialog = null;
                        cursorDialogEnd = null;
                        cursorQuest = new Database.Quest();
                        cursorQuest.ID = id;
                        // Column 1 holds prerequisite quest IDs separated by commas, and a lone
                        // "-" means none. Column 2 is the cost, which is 0 for a non-numeric cell.
                        cursorQuest.Previous = sheet.ReadString("Quests", 1, i).Split(',');
                        cursorQuest.Cost = sheet.ReadInt("Quests", 2, i);

                        if(cursorQuest.Previous.Length == 1 && cursorQuest.Previous[0] == "-")
                        {
                            cursorQuest.Previous = new string[0];
                        }

                        App.Data.Quests.Add(cursorQuest);
                    }
                    // Columns 4 to 8 hold a begin-cutscene action and columns 11 to 15 an
                    // end-cutscene action; the suffixes "b" and "e" keep their dialog IDs apart.
                    ReadCutscene(sheet, 4, i, cursorQuest, cursorQuest.CutsceneBegin, ref cursorDialog, "b");
                    ReadCutscene(sheet, 11, i, cursorQuest, cursorQuest.CutsceneEnd, ref cursorDialogEnd, "e");

                    // These checks run on every row against the whole end cutscene read so far,
                    // and Arg2 of the first matching action holds the reward JSON. When several
                    // gift kinds exist, the later check wins: GiftStoryFinish over GiftDay over
                    // GiftHalfDay.
                    var giftHalfDay = cursorQuest.CutsceneEnd.FirstOrDefault(action => action.Object == "Global" && action.Action == "GiftHalfDay");
                    if (giftHalfDay != null)
                    {
                        cursorQuest.Reward = ReadReward(giftHalfDay.Arg2);
                        cursorQuest.RewardType = Database.Quest.QuestRewardType.Small;
                    }
                    
                    var giftDay = cursorQuest.CutsceneEnd.FirstOrDefault(action => action.Object == "Global" && action.Action == "GiftDay");
                    if (giftDay != null)
                    {
                        cursorQuest.Reward = ReadReward(giftDay.Arg2);
                        cursorQuest.RewardType = Database.Quest.QuestRewardType.Medium;
                    }

                    var giftStoryFinish = cursorQuest.CutsceneEnd.FirstOrDefault(action => action.Object == "Global" && action.Action == "GiftStoryFinish");
                    if (giftStoryFinish != null)
                    {
                        cursorQuest.Reward = ReadReward(giftStoryFinish.Arg2);
                        cursorQuest.RewardType = Database.Quest.QuestRewardType.Large;
                    }

                    // Looks in the loaded scenes for a timeline controller whose ID equals the
                    // quest ID; the search is repeated for each row.
                    var timeline = UnityEngine.Object.FindObjectsOfType<TimelinePlayableController>().FirstOrDefault(x => x.ID == cursorQuest.ID);
                    if(timeline != null)
                    {
                        cursorQuest.Decor = timeline.GetRestoreDecorID();
                    }

                    yield return null;
                }

                
            }

            // Only quests at indexes 0 to 114 are kept. With 115 or fewer quests, count is 0 or
            // negative and nothing is removed.
            int firstIndex = 115;
            int count = App.Data.Quests.Count - firstIndex;
            if (count > 0)
                App.Data.Quests.RemoveRange(firstIndex, count);

            // Подготовить данные по сохранению прогресса
            AppUser user = App.User;
            // Saved progress in App.User is discarded: decor progress is emptied and every kept
            // quest starts Unstarted. This runs even when the Quests sheet was empty, which leaves
            // the user with no quests.
            user.Quests.Clear();
            user.Decors.Clear();

            for (int i = 0; i < App.Data.Quests.Count; i++)
            {
                user.Quests.Add(new UserQuest 
                { 
                    ID = App.Data.Quests[i].ID, 
                    State = UserQuest.QuestState.Unstarted 
                });
            }
        }
    }

    /// <summary>
    /// Turns a JSON object such as {"Coin":100,"Gem":5} into the pairs (Coin,100) and (Gem,5); each
    /// value goes through int.Parse, so 1.5 throws. Null or empty text returns null, meaning no
    /// reward.
    /// </summary>
    private static Quantity[] ReadReward(string json)
    {
        if(string.IsNullOrEmpty(json))
            return  null;

        var rewardMap = (Dictionary<string, object>)MiniJson.JsonDecode(json);
        return rewardMap
            .Select(pair => new Quantity(pair.Key, int.Parse(pair.Value.ToString())))
            .ToArray();
    }

    /// <summary>
    /// Reads the five-cell action at columns x to x+4 of row i. A non-Speech action is appended
    /// directly and closes the open dialog. Consecutive Speech rows merge into one DialogInfo,
    /// which the cutscene references through a Global/Dialog action whose Arg2 is the dialog ID. An
    /// empty Object cell changes nothing, so a blank row does not split a dialog.
    /// </summary>
    private static void ReadCutscene(GoogleSheet sheet, int x, int i, Database.Quest cursorQuest, List<Database.CutsceneAction> cursorCutscene, ref DialogInfo cursorDialog, string dialogSuffix)
    {
        string actionObject = sheet.ReadString("Quests", x, i);
        if(!string.IsNullOrEmpty(actionObject))
        {
            var action = new Database.CutsceneAction() 
            {
                Object = actionObject,
                Action = sheet.ReadString("Quests", x+1, i),
                Arg1   = sheet.ReadString("Quests", x+2, i),
                Arg2   = sheet.ReadString("Quests", x+3, i),
                Arg3   = sheet.ReadString("Quests", x+4, i),
            };

            if(action.Action != "Speech")
            {
                cursorCutscene.Add(action);
                cursorDialog = null;
            }
            else
            {
                if(cursorDialog == null)
                {
                    // Dialogs are numbered from 0 by counting the Dialog actions already in this
                    // cutscene; the second dialog of quest "7"'s begin cutscene becomes "q7b_1".
                    var dialogId = "q" + cursorQuest.ID + dialogSuffix + "_" + cursorCutscene.Count(a => a.Action == "Dialog");

                    cursorDialog = new DialogInfo() { ID = dialogId };
                    cursorCutscene.Add(new Database.CutsceneAction() { Object = "Global", Action = "Dialog", Arg2 = dialogId });

                    App.Data.Dialogs.Add(cursorDialog);
                }

                string qid = null, qid2 = null, emoji = null, emojiFx = null;
                string[] extensions = new string[0];
                // Arg2 holds extensions separated by ';'. Each one is tested first as an FX emoji,
                // then as an emoji, then as a quest reference, and a later extension of the same
                // kind overwrites an earlier one.
                if(!string.IsNullOrEmpty(action.Arg2))
                {
                    extensions = action.Arg2.Split(';');
                }
                foreach (string ext in extensions)
                {
                    if(App.UI.Get<DialogPanel>().IsFXEmojiValid(ext))
                    {
                        emojiFx = ext;
                    }    
                    else
                    if(App.UI.Get<DialogPanel>().IsEmojiValid(ext))
                    {
                        emoji = ext;
                    }
                    else 
                    {
                        // The pattern is not anchored, so any text containing "q" matches. Group 1
                        // is the text inside the brackets: "q(12)" gives "12", while a bare "q"
                        // gives an empty group and so the current quest.
                        var m = Regex.Match(ext, @"q(?:\((.*)\))?");
                        if(m.Success)
                        {
                            var questId = m.Groups[1].Value;
                            if(string.IsNullOrEmpty(questId))
                                questId = cursorQuest.ID;

                            // The first quest reference goes to QuestID; any later one overwrites
                            // QuestID2.
                            if(qid == null)
                                qid  = questId;
                            else
                                qid2 = questId;
                        }
                    }
                }

                cursorDialog.Phrases.Add(
                    new DialogInfo.CharPhrase() 
                    { 
                        Name = action.Object, 
                        Text = action.Arg1, 
                        QuestID = qid, 
                        QuestID2 = qid2,
                        Emoji = emoji, 
                        EmojiFX = emojiFx,
                    });

                // Each speaker is added once as an actor. The dialog's first speaker sits on the
                // left and all later speakers on the right.
                if(cursorDialog.Actors.All(a => a.Name != action.Object))
                {
                    cursorDialog.Actors.Add(new DialogInfo.CharInfo() 
                    { 
                        Name = action.Object, 
                        Left = cursorDialog.Actors.Count == 0 
                    });
                }
            }
        }
    
    }

    /// <summary>
    /// Reads key/value pairs from columns 0 and 1 starting at row 0, where a later duplicate key
    /// overwrites an earlier one. Each key that matches a public instance field of
    /// Database.Settings is then written into App.Data.Setting through reflection, and keys without
    /// a matching field are ignored.
    /// </summary>
    private static void RefreshSettings(GoogleSheet sheet)
    {
        SetRefreshState(RefreshStage.Settings);

        var settings = new Dictionary<string, string>();

        int length = sheet.Length("Settings");
        for (int i = 0; i < length; i++)
        {
            string key = sheet.ReadString("Settings", 0, i);
            string value = sheet.ReadString("Settings", 1, i);
            if (!string.IsNullOrEmpty(key))
            {
                settings[key] = value;
            }
        }

        var fields = typeof(Database.Settings).GetFields(BindingFlags.Instance | BindingFlags.Public);
        foreach (var setting in settings)
        {
            var field = fields.FirstOrDefault(x => x.Name == setting.Key);
            if (field != null)
            {
                Fill(App.Data.Setting, field, setting.Value);
            }
        }

        string productId;
        // Depends on App.Data.Products already being filled by the static archive stage; First
        // throws when no product has this ID.
        if (settings.TryGetValue("StrongboxProductId", out productId)) 
        {
            App.Data.Setting.StrongboxProduct = App.Data.Products.First(x => x.ID == productId);
        }
    }

    /// <summary>
    /// Converts the text to the field's type: int, float (invariant culture, so "1.5" parses on any
    /// device locale), string as is, or another reference type through JsonUtility. Empty text
    /// throws, and so does any other value type, such as bool.
    /// </summary>
    private static void Fill(object config, FieldInfo field, string data)
    {
        if (string.IsNullOrEmpty(data))
        {
            throw new Exception("Setting " + field.Name + " can't be null");
        }

        object value = null;
        if (field.FieldType == typeof(int))
        {
            value = int.Parse(data);
        }
        else if (field.FieldType == typeof(float))
        {
            value = float.Parse(data, System.Globalization.CultureInfo.InvariantCulture);
        }
        else if (field.FieldType == typeof(string))
        {
            value = data;
        }
        else if (field.FieldType.IsValueType)
        {
            throw new Exception("Can't support value type " + field.FieldType + " please write custom parsing");
        }
        else
        {
            value = JsonUtility.FromJson(data, field.FieldType);
        }

        field.SetValue(config, value);
    }
    /// <summary>
    /// Downloads the gzipped archive and passes its bytes to RefreshArchive. On a network or HTTP
    /// error it only logs, so the current data stays in place.
    /// </summary>
    public static IEnumerator RefreshStatic() 
    {
        SetRefreshState(RefreshStage.Static);

        string url = "https://static-dev.example/data/current/static.json.gz";
        UnityWebRequest www = UnityWebRequest.Get(url);
        yield return www.SendWebRequest();

        if(www.isNetworkError || www.isHttpError) 
        {
            Debug.LogError(www.error);
        }
        else 
        {
            RefreshArchive(www.downloadHandler.data);
        }
    }

    #region web archive
    /// <summary>
    /// Decompresses the bytes, decodes the JSON into a dictionary keyed by section names such as
    /// "inapp.json", and parses each section. Order matters: RefreshMisc fills Condition and Term
    /// for ads and offers, and products must exist before offers look them up.
    /// </summary>
    public static void RefreshArchive(byte[] bytes) 
    {
        var compressed	    = new MemoryStream(bytes);
        var gzDecompressor  = new GZipStream(compressed, CompressionMode.Decompress);
        var reader          = new StreamReader(gzDecompressor);
        var data            = reader.ReadToEnd();

        var db              = (Dictionary<string, object>)MiniJson.JsonDecode(data);

        RefreshMisc(db);
        RefreshArchiveProducts(db);
        RefreshArchiveAdvertices(db);
        RefreshArchiveOffer(db);
    } 

    /// <summary>
    /// Both tables are replaced on every call. Each condition's "terms" array lists keys into Term,
    /// and an unknown key throws KeyNotFoundException.
    /// </summary>
    private static void RefreshMisc(Dictionary<string, object> db)
    {
        Term = new Dictionary<string, Database.Condition.Term>();
        var terms = (Dictionary<string, object>)db["condition_term.json"];
        foreach(var pair in terms) 
        {
            var data = (Dictionary<string, object>)pair.Value;
            Term[pair.Key] = new Database.Condition.Term 
            {
                Param = ReadString(data, "param"),
                Operator = ReadString(data, "op"),
                Value = ReadInt(data, "value"),
            };
        }

        Condition = new Dictionary<string, Database.Condition>();
        var conditions = (Dictionary<string, object>)db["condition.json"];
        foreach (var pair in conditions)
        {
            var data = (Dictionary<string, object>)pair.Value;

            var cterms = ((IEnumerable<object>)data["terms"]).Select(x => Term[x.ToString()]);
            Condition[pair.Key] = new Database.Condition
            {
                ID =  ReadString(data, "sysName"),
                Terms = new List<Database.Condition.Term>(cterms),
            };
        }
    }

    /// <summary>
    /// Lookup tables from the latest archive, used by the ad and offer parsers; they stay null
    /// until RefreshMisc runs.
    /// </summary>
    private static  Dictionary<string, Database.Condition> Condition;
    private static Dictionary<string, Database.Condition.Term> Term;
    /// <summary>
    /// Keeps only active ad events and converts cooldowns from hours in the archive to seconds, so
    /// 2 becomes 7200. Each event maps condition names to chances, and the list is sorted with the
    /// highest chance first.
    /// </summary>
    private static void RefreshArchiveAdvertices(Dictionary<string, object> db) 
    {
        App.Data.Advertices.Clear();

        var adEvents = (Dictionary<string, object>)db["adevent.json"];
        foreach (Dictionary<string, object> data in adEvents.Values) 
        {
            var isactive = ReadBool(data, "isactive");
            if (isactive) 
            {
                var advertise = new Database.Advertise();
                advertise.Placement = ReadString(data, "event");
                advertise.Cooldownable = !ReadBool(data, "ignoreCd");
                advertise.Cooldown = ReadFloat(data, "cooldown") * 60 * 60;
                advertise.CooldownOther = ReadFloat(data, "globalcooldown") * 60 * 60;
                advertise.Limit = ReadInt(data, "dailycap");

                var aconditions = (Dictionary<string, object>)(data)["conditions"];
                advertise.Conditions = aconditions.Select(p => 
                {
                    var cond = Condition[p.Key];
                    // Chance is set on the result of Clone() rather than on the entry stored in
                    // Condition.
                    cond = cond.Clone();
                    cond.Сhance = int.Parse(p.Value.ToString());
                    return cond;
                   
                }).OrderByDescending(x => x.Сhance)
                .ToList();

                App.Data.Advertices.Add(advertise);
            }
        }
    }

    /// <summary>
    /// Every inapp entry becomes a product, active or not, and App.Data.Products is replaced as a
    /// whole. The "price" key must be present; Coins comes from its "Coin" field (0 if absent), and
    /// Items from the optional reward map (empty if missing or null).
    /// </summary>
    private static void RefreshArchiveProducts(Dictionary<string, object> db) 
    {
        var products = new List<AppProduct>();
        var inApps = (Dictionary<string, object>)db["inapp.json"];
        foreach (Dictionary<string, object> data in inApps.Values) 
        {
            var id = ReadString(data, "sysName");
            var product = new AppProduct()
            {
                ID = id,
                StoreID = ReadString(data, "storeId_GooglePlay"),
            };
            var price = (Dictionary<string, object>)(data)["price"];
            if(price != null)
            {
                product.Coins = (price == null) ? 0 : ReadInt(price, "Coin");
            }

            var itemslist = new List<Quantity>();
            if(data.TryGetValue("reward", out var items) && items != null) 
            {
                foreach (var item in (Dictionary<string, object>)(items)) 
                {
                    itemslist.Add(new Quantity(item.Key, int.Parse(item.Value.ToString())));
                }
            }
            
            product.Items = itemslist.ToArray();
            
            products.Add(product);
        }
        App.Data.Products = products.ToArray();
    }

    /// <summary>
    /// Keeps only active offers and converts lifetime and cooldown from hours to seconds, so 24
    /// becomes 86400. The named product must exist in App.Data.Products and every condition name
    /// must exist in Condition, or First or the indexer throws. Conditions here are not cloned.
    /// </summary>
    private static void RefreshArchiveOffer(Dictionary<string, object> db) 
    {
        var offers = new List<Database.Offer>();
        var offersJson = (Dictionary<string, object>)db["offer.json"];
        foreach (var pair in offersJson) 
        {
            var data = (Dictionary<string, object>)pair.Value;
            var isactive = ReadBool(data, "active");
            if (isactive) 
            {
                var offer = new Database.Offer();
                offer.ID = ReadString(data, "sysName");
                offer.Discount = ReadInt(data, "discountValue");
                offer.Duration = ReadFloat(data, "lifetime") * 60 * 60;
                offer.Cooldown = ReadFloat(data, "cooldown") * 60 * 60;
                var productId = ReadString(data, "inapp");
                offer.Product = App.Data.Products.First(x => x.ID == productId);
                offer.Conditions = new List<Database.Condition>();
                var offerConditions = (List<object>)(data)["condition"];

                foreach (var sysName in offerConditions) {
                    offer.Conditions.Add(Condition[sysName.ToString()]);
                }

                offers.Add(offer);
            }
        }
        App.Data.Offers = offers;
    }

    /// <summary>
    /// A missing key gives null, 0, 0 or false. A present value is parsed from its ToString text,
    /// so both JSON numbers and numeric strings work; ReadString casts, and a non-string value
    /// throws.
    /// </summary>
    static string ReadString(this Dictionary<string, object> dict, string key) { return (!dict.ContainsKey(key)) ? null : (string)dict[key]; }
    static int ReadInt(this Dictionary<string, object> dict, string key) { return (!dict.ContainsKey(key)) ? 0 : int.Parse(dict[key].ToString()); }
    static float ReadFloat(this Dictionary<string, object> dict, string key) { return (!dict.ContainsKey(key)) ? 0 : float.Parse(dict[key].ToString()); }
    static bool ReadBool(this Dictionary<string, object> dict, string key) { return (dict.ContainsKey(key)) && bool.Parse(dict[key].ToString()); }
    #endregion web archive

    #region GoogleSheets
    /// <summary>
    /// Holds one spreadsheet fetched with grid data and parsed by JsonUtility into these structs. A
    /// cell is addressed by sheet title, column x and row y within the sheet's first data block.
    /// Every reader catches errors and returns 0 or null, so callers treat missing sheets, rows and
    /// cells as empty.
    /// </summary>
    public class GoogleSheet
    {
        private const string URL = "https://sheets.googleapis.com/v4/spreadsheets/{0}?includeGridData=true&key={1}";

        [Serializable]
        struct Document { public string spreadsheetId; public Sheet[] sheets; } 

        [Serializable]
        struct Sheet { public SheetProperties properties; public SheetData[] data; }

        [Serializable]
        struct SheetData { public SheetDataRow[] rowData; }

        [Serializable]
        struct SheetDataRow { public SheetDataValue[] values; }

        [Serializable]
        struct SheetDataValue { public SheetDataValueUser userEnteredValue; public SheetDataValueUser effectiveValue; }

        /// <summary>
        /// Only text and number values are mapped; other cell kinds, such as booleans, read as
        /// empty.
        /// </summary>
        [Serializable]
        struct SheetDataValueUser { public string stringValue; public int numberValue; }

        [Serializable]
        struct SheetProperties { public string title; }

        private Document document;

        public bool Failed { get; private set; }

        public GoogleSheet()
        {

        }
        
        /// <summary>
        /// Yields every frame until the request is done and reports progress from 0 to 1 through
        /// onProgress. Failed is set on a network or HTTP error, and callers check it after the
        /// coroutine ends, as RefreshExcel does.
        /// </summary>
        public IEnumerator Load(string sheetId, string key, Action<float> onProgress = null)
        {
            Failed = false;
            string url = string.Format(URL, sheetId, key);
            UnityWebRequest www = UnityWebRequest.Get(url);
            var request = www.SendWebRequest();

            while(!request.isDone)
            {
                if(onProgress != null)
                    onProgress(request.progress);
                yield return null;
            }

            if(www.isNetworkError || www.isHttpError) 
            {
                Debug.Log(www.error);
                Failed = true;
            }
            document = JsonUtility.FromJson<Document>(www.downloadHandler.text);
        }

        /// <summary>
        /// Counts rows in the sheet's first data block, header rows included; returns 0 when the
        /// sheet or the document is missing.
        /// </summary>
        public int Length(string table)
        {
            try
            {
                var sheet = document.sheets.First(s => s.properties.title == table);
                return sheet.data[0].rowData.Length;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Numeric cells have no text, so their number is returned as text instead; 42 becomes
        /// "42", but a cell holding 0 gives back its empty text. Short rows omit trailing cells, so
        /// an index past the end reaches the catch and returns null.
        /// </summary>
        public string ReadString(string table, int x, int y)
        {
            try
            {
                var sheet  = document.sheets.First(s => s.properties.title == table);
                var rows   = sheet.data[0].rowData;
                var result = rows[y].values[x].effectiveValue.stringValue;
                if(string.IsNullOrEmpty(result) && rows[y].values[x].effectiveValue.numberValue != 0)
                {
                    result =  rows[y].values[x].effectiveValue.numberValue.ToString();
                }
                return result;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the cell's number, or 0 for text cells, missing cells and missing sheets.
        /// </summary>
        public int ReadInt(string table, int x, int y)
        {
            try
            {
                var sheet  = document.sheets.First(s => s.properties.title == table);
                var rows   = sheet.data[0].rowData;
                return rows[y].values[x].effectiveValue.numberValue;
            }
            catch
            {
                return 0;
            }
        }
    }
    #endregion GoogleSheets
}
