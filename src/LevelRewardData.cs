/*
 * Extends RewardData with the level number and level mode a reward belongs to. The base
 * constructor sets the coins and goods before these two fields are assigned.
 */
using System.Xml;
using System.Collections.Generic;

public class LevelRewardData : RewardData {

	public int level;
	public LevelMode levelMode;

	public LevelRewardData (string id, int level, LevelMode levelMode, int hardCoin, int softCoin, Dictionary<string, int> vGoods, bool randomVGoods = false) : base(id, hardCoin, softCoin, vGoods, randomVGoods) {
		this.level = level;
		this.levelMode = levelMode;
	}

	public LevelRewardData (string id, int level, LevelMode levelMode, XmlNodeList nodeList) : base(id, nodeList) {
		this.level = level;
		this.levelMode = levelMode;
	}
}
