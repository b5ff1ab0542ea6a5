/*
 * Parses an XML rewards configuration into three lists (plain rewards keyed by id, level rewards
 * keyed by level and mode, and routines) plus four integer popup settings, all during
 * construction. The public lookups GetRewardData and GetLevelRewardData first find a raw entry.
 * They then pass it through GetRewards, which keeps only energy and booster goods. For random
 * entries, GetRewards picks one good, weighted by the player's current inventory read from
 * DataManager. A level that has no configured reward but has a boss falls back to the "BossFight"
 * routine under a generated id. A lookup builds a new data object, or returns null when nothing
 * would be granted.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class RewardManager {

    public static readonly string facebookConnectRewardsKey = "facebook_connect";

    /// <summary>
    /// Searched linearly by id, so when ids repeat the first entry wins.
    /// </summary>
    private List<RewardData> rewards;
    /// <summary>
    /// Matched on level and mode together, and the first match wins.
    /// </summary>
    private List<LevelRewardData> levelRewards;
    /// <summary>
    /// Routine templates. In this class only the "BossFight" id is ever looked up.
    /// </summary>
    private List<RewardData> routines;

    /// <summary>
    /// These four settings stay 0 unless the settings/levelRewards section supplies them.
    /// </summary>
    private int _levelRewardPopupSlashCountForSlashTheBox;
    public int levelRewardPopupSlashCountForSlashTheBox { get { return _levelRewardPopupSlashCountForSlashTheBox; } }

    private int _levelRewardPopupSlashCountForHelperButton;
    public int levelRewardPopupSlashCountForHelperButton { get { return _levelRewardPopupSlashCountForHelperButton; } }

    private int _levelRewardPopupTouchCountForHelperButton;
    public int levelRewardPopupTouchCountForHelperButton { get { return _levelRewardPopupTouchCountForHelperButton; } }

    private int _levelRewardPopupHelperButtonShowCountForPermenant;
    public int levelRewardPopupHelperButtonShowCountForPermenant { get { return _levelRewardPopupHelperButtonShowCountForPermenant; } }

    public RewardManager (XmlNodeList rewardsNode)
    {
        // Create rewards and level rewards lists
        SetRewards (rewardsNode);
    }

    /// <summary>
    /// Recreates all three lists, so each call starts from empty. Top-level nodes with other names
    /// are skipped. A child without an id attribute makes GetNamedItem return null, and reading
    /// .Value then throws.
    /// </summary>
    private void SetRewards(XmlNodeList rewardsNode)
    {
        // Create reward list
        rewards = new List<RewardData>();

        // Create level rewards list
        levelRewards = new List<LevelRewardData>();

        // Create routine list
        routines = new List<RewardData>();

        // Iterate through rewards xml node list
        foreach (XmlNode node in rewardsNode)
        {
            string nodeName = node.Name;

            // Get reward nodes and add them to rewards list
            if (nodeName == "rewards") {
                // Iterate through reward node list
                foreach (XmlNode rewardNode in node.ChildNodes) {
                    // Add reward data to rewards list
                    rewards.Add (new RewardData (rewardNode.Attributes.GetNamedItem ("id").Value, rewardNode.ChildNodes));
                }
            }
            // Get level reward nodes and add them to level reward list
            else if (nodeName == "levelRewards") {
                // Iterate through level reward node list
                foreach (XmlNode levelRewardNode in node.ChildNodes) {
                    // Get attributes
                    string id = levelRewardNode.Attributes.GetNamedItem("id").Value;
                    // int.Parse throws on a missing or non-numeric level attribute.
                    int level = int.Parse (levelRewardNode.Attributes.GetNamedItem("level").Value);
                    // Only the exact string "Casual" gives Casual mode; any other value, including
                    // "casual", becomes Ninja.
                    LevelMode levelMode = levelRewardNode.Attributes.GetNamedItem("levelMode").Value == "Casual" ? LevelMode.Casual : LevelMode.Ninja;

                    // Add level reward to level rewards list
                    levelRewards.Add (new LevelRewardData (id, level, levelMode, levelRewardNode.ChildNodes));
                }
            }
            // Get routine nodes and add them to routine list
            else if (nodeName == "routines") {
                // Iterate through routine node list
                foreach (XmlNode routineNode in node.ChildNodes) {
                    // Get attributes
                    string id = routineNode.Attributes.GetNamedItem ("id").Value;

                    // Add routine to routine list
                    routines.Add (new RewardData (id, routineNode.ChildNodes));
                }
            }
            else if (nodeName == "settings") {
                // Only the levelRewards child is read. If a key appears twice, the later value
                // overwrites the earlier one.
                foreach (XmlNode setting in node.ChildNodes) {
                    string settingKey = setting.Name;

                    if (settingKey == "levelRewards") {
                        foreach (XmlNode levelRewardSetting in setting.ChildNodes) {
                            string levelRewardSettingKey = levelRewardSetting.Name;

                            // int.Parse accepts surrounding whitespace but throws on empty or
                            // non-numeric text.
                            if (levelRewardSettingKey == "slashCountForSlashTheBox") {
                                _levelRewardPopupSlashCountForSlashTheBox = int.Parse (levelRewardSetting.InnerText);
                            }
                            else if (levelRewardSettingKey == "slashCountForHelperButton") {
                                _levelRewardPopupSlashCountForHelperButton = int.Parse (levelRewardSetting.InnerText);
                            }
                            else if (levelRewardSettingKey == "touchCountWithoutSlashForHelperButton") {
                                _levelRewardPopupTouchCountForHelperButton = int.Parse (levelRewardSetting.InnerText);
                            }
                            else if (levelRewardSettingKey == "helperButtonShowCountForPermenant") {
                                _levelRewardPopupHelperButtonShowCountForPermenant = int.Parse (levelRewardSetting.InnerText);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// A good passes only if it is the energy key or a key that Booster.GetType maps to something
    /// other than None.
    /// </summary>
    private bool isVGoodValid(string key)
    {
        // Energy is valid
        if (key == InGameItemKeys.GetEnergyKey ()) return true;

        // Boosters
        if (Booster.GetType (key) != BoosterType.None) return true;

        // Return false otherwise
        return false;
    }    

    private RewardData GetRawRewardData(string rewardId)
    {
        // Get reward data
        return FindRawRewardData (rewardId);
    }

    /// <summary>
    /// A configured entry takes priority. Only when none exists and the level data has a boss is a
    /// reward built from the BossFight routine, copying its coins, goods and random flag.
    /// </summary>
    private LevelRewardData GetRawLevelRewardData(int level, LevelMode levelMode)
    {
        // Get level reward data
        LevelRewardData rawData = FindRawLevelRewardData (level, levelMode);

        //  Check for raw data
        if (rawData == null) {

            // Check bossfight routine
            if (routines != null) {
                LevelData levelData = DataManager.Instance.GetLevelData (level);

                if (levelData != null && levelData.boss != null) {
                    RewardData routine = FindRoutine ("BossFight");

                    if (routine != null) {
                        // For example, level 12 in Ninja mode gets the id "NinjaBoss_12".
                        string bossRewardId = GetBossFightRewardId (level, levelMode);
                        return new LevelRewardData (bossRewardId, level, levelMode, routine.hardCoin, routine.softCoin, routine.vGoods, routine.isVGoodsRandom);
                    }
                }
            }
        }
        else {
            return rawData;
        }

        return null;
    }

    private RewardData FindRawRewardData(string id)
    {
        // Get reward with id
        foreach (RewardData data in rewards)
        {
            if (data.id == id) return data;
        }

        return null;
    }

    private LevelRewardData FindRawLevelRewardData(int level, LevelMode levelMode)
    {
        // Get level reward with level and level mode
        foreach (LevelRewardData data in levelRewards)
        {
            if (data.level == level && data.levelMode == levelMode) return data;
        }

        return null;
    }

    private RewardData FindRoutine(string id)
    {
        // Get routine with id
        foreach (RewardData data in routines) {
            if (data.id == id) return data;
        }

        return null;
    }

    /// <summary>
    /// For example, Casual mode and level 5 give "CasualBoss_5".
    /// </summary>
    private string GetBossFightRewardId(int level, LevelMode levelMode)
    {
        return (levelMode == LevelMode.Casual ? "CasualBoss" : "NinjaBoss") + "_" + level;
    }

    // Example: AchieveLevelReward_1 -> AchieveLevelReward_ and 1
    public static void GetRewardPrefixAndParamater(string id, out string prefix, out int parameter)
    {
        // A null or empty id yields a null prefix and parameter 0.
        if (!string.IsNullOrEmpty (id))
        {
            bool parse = false;
            // Trace: for "AchieveLevelReward_1", lastIndex is 18, "1" parses, and the prefix
            // becomes "AchieveLevelReward_".
            int lastIndex = id.LastIndexOf ('_');

            // lastIndex > 0 rules out a leading underscore such as "_5", and the length check
            // rules out a trailing one such as "Reward_". Both fall through and keep the whole id
            // as the prefix.
            if (lastIndex > 0 && lastIndex + 1 < id.Length) {
                // int.TryParse accepts a sign, so "Bonus_-3" gives prefix "Bonus_" and parameter
                // -3. Text like "Bonus_x" fails and falls through.
                parse = int.TryParse (id.Substring (lastIndex + 1, id.Length - lastIndex - 1), out parameter);

                if (parse) {
                    prefix = id.Substring (0, lastIndex + 1);
                    return;
                }
            }

            prefix = id;
            parameter = 0;
        }
        else {
            prefix = null;
            parameter = 0;
        }
    }
    
    /// <summary>
    /// The random pick is already resolved, so the result is marked non-random. Each call can roll
    /// a different good. Returns null for an unknown id or when nothing positive would be granted.
    /// </summary>
    public RewardData GetRewardData(string rewardId)
    {
        // Get reward data
        RewardData rawData = GetRawRewardData (rewardId);

        if (rawData != null) {
            int hardCoin;
            int softCoin;
            Dictionary<string, int> vGoods;
            bool hasRewards = GetRewards (rawData, out hardCoin, out softCoin, out vGoods);

            if (hasRewards) {
                return new RewardData (rawData.id, hardCoin, softCoin, vGoods, false);
            }
        }

        return null;
    }

    /// <summary>
    /// Rebuilds the result from the requested level and mode, with the same random resolution and
    /// null cases as GetRewardData.
    /// </summary>
    public LevelRewardData GetLevelRewardData(int level, LevelMode levelMode)
    {
        // Get level reward data
        LevelRewardData rawData = GetRawLevelRewardData (level, levelMode);

        if (rawData != null) {
            int hardCoin;
            int softCoin;
            Dictionary<string, int> vGoods;
            bool hasRewards = GetRewards (rawData, out hardCoin, out softCoin, out vGoods);

            if (hasRewards) {
                return new LevelRewardData (rawData.id, level, levelMode, hardCoin, softCoin, vGoods, false);
            }
        }

        return null;
    }

    /// <summary>
    /// The outputs are set before any early return so callers always see defined values. vGoods
    /// stays null when the raw entry has no goods, yet coins alone can still make the result true.
    /// </summary>
    private bool GetRewards(RewardData rawData, out int hardCoin, out int softCoin, out Dictionary<string, int> vGoods)
    {
        hardCoin = 0;
        softCoin = 0;
        vGoods = null;

        // No reward is found
        if (rawData == null) return false;

        // Get vgoods
        Dictionary<string, int> rawVGoods = rawData.vGoods;
        
        if (rawVGoods != null && rawVGoods.Count > 0)
        {
            // create v goods list
            vGoods = new Dictionary<string, int>(rawVGoods.Count);

            // Check if vgoods is random
            if (rawData.isVGoodsRandom) {

                // Prepare valid vGoods
                List<string> validVGoods = new List<string>();
                // An "AllBoosters" key widens the pool to every booster type except None, whatever
                // other keys the entry has.
                if (rawVGoods.ContainsKey("AllBoosters")) {
                    Array boosterTypes = Enum.GetValues (typeof(BoosterType));

                    foreach (BoosterType type in boosterTypes) {
                        if (type != BoosterType.None) {
                            validVGoods.Add (InGameItemKeys.GetBoosterKey (type));
                        }
                    }
                }
                else {
                    foreach (KeyValuePair<string, int> rawVGood in rawVGoods)
                    {
                        string vGood = rawVGood.Key;

                        if (isVGoodValid (vGood)) {
                            validVGoods.Add (vGood);
                        }
                    }
                }

                // Get random vgood
                if (validVGoods.Count > 0) {
                    // This can return null when no candidate earns a weight (energy full, booster
                    // locked, or no item found), and then no good is added.
                    string randomVGood = GetRandomGoodsForUser (validVGoods);

                    if (!string.IsNullOrEmpty (randomVGood)) {
                        // Without AllBoosters, the chosen key came from rawVGoods, so the lookup
                        // finds it. With AllBoosters, the chosen booster may not be a key, so its
                        // count comes from the AllBoosters entry.
                        int giftCount = rawVGoods.ContainsKey ("AllBoosters") ? rawVGoods ["AllBoosters"] : rawVGoods [randomVGood];
                        vGoods.Add (randomVGood, giftCount);
                    }
                }
            }
            // Non-random
            else {
                foreach (KeyValuePair<string, int> rawVGood in rawVGoods) {
                    string vGood = rawVGood.Key;

                    if (isVGoodValid (vGood)) {
                        vGoods.Add (vGood, rawVGood.Value);
                    }
                }
            }
        }

        // Get hardCoin
        hardCoin = rawData.hardCoin;

        // Get softCoin
        softCoin = rawData.softCoin;

        // Empty add to reward popup
        if (hardCoin > 0 || softCoin > 0 || (vGoods != null && vGoods.Count > 0)) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Energy gets a flat weight of 25, but only while below its maximum. An unlocked booster gets
    /// 100 minus 10 per owned item, never below 1. For example, owning 3 gives 70 and owning 12
    /// gives 1, so boosters the player has fewer of are likelier. Goods with no weight cannot be
    /// picked.
    /// </summary>
    private string GetRandomGoodsForUser(List<string> vGoods)
    {
        DataManager dataManager = DataManager.Instance;

        // Prepare weight list for vGoods
        Dictionary<string, int> weights = new Dictionary<string, int> (5);
        foreach (string vGood in vGoods) {

            // Add energy
            if (vGood == InGameItemKeys.GetEnergyKey ()) {
                InGameItem energy = dataManager.energyItem;

                // Add energy only if it is not full
                if (energy.count < energy.settings.maxAmount)
                {
                    weights.Add(vGood, 25);
                }
            }
            // Add boosters
            else {
                BoosterType type = Booster.GetType (vGood);

                if (type != BoosterType.None) {
                    bool isBoosterUnlocked = dataManager.IsBoosterUnlocked (type);

                    if (isBoosterUnlocked) {
                        InGameItem booster = dataManager.GetInGameItem (vGood);
                        if (booster != null) {
                            weights.Add (vGood, Mathf.Max (100 - booster.count * 10, 1));   
                        }
                    }
                }
            }
        }

        // Get random from weights
        return GetRandomGoodsByWeight (weights);
    }

    /// <summary>
    /// Roulette selection: a roll in [0, total) is compared against running sums in dictionary
    /// order. With energy 25 and a booster 70, the total is 95; a roll of 30 passes energy (25 is
    /// not greater than 30) and lands on the booster (95). Weights are at least 1, so the total is
    /// positive when the dictionary is non-empty.
    /// </summary>
    private string GetRandomGoodsByWeight(Dictionary<string, int> weights)
    {
        if (weights != null && weights.Count > 0) {

            // Get total weight
            int totalWeight = 0;
            foreach (int weight in weights.Values) {
                totalWeight += weight;
            }
            // Unity's integer Random.Range excludes its maximum, so the roll is below totalWeight
            // and the loop always finds a key.
            int randomWeight = UnityEngine.Random.Range (0, totalWeight);

            int currentWeight = 0;
            foreach (KeyValuePair<string, int> weightPair in weights) {
                currentWeight += weightPair.Value;

                if (currentWeight > randomWeight)
                    return weightPair.Key;
            }
        }

        return null;
    }
}
