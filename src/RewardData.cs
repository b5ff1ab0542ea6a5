/*
 * Holds a reward's id, its hard and soft coin amounts, and a map from goods names to counts, set
 * either directly or from child XML elements. The XML constructor reads only elements named
 * hardCoin, softCoin and vGoods and ignores the rest. Values that are missing keep their defaults,
 * and vGoods stays null.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;

public class RewardData {

	public string id;
	public int hardCoin;
	public int softCoin;
	public Dictionary<string, int> vGoods;
	public bool isVGoodsRandom;

	public RewardData (string id, int hardCoin, int softCoin, Dictionary<string, int> vGoods, bool randomVGoods = false) {
		this.id = id;
		this.hardCoin = hardCoin;
		this.softCoin = softCoin;
		this.vGoods = vGoods;
		this.isVGoodsRandom = randomVGoods;
	}

	public RewardData (string id, XmlNodeList nodeList) {
		this.id = id;

		foreach (XmlNode node in nodeList) {

			switch (node.Name) {
			case "hardCoin":
				hardCoin = int.Parse(node.InnerText);
				break;
			case "softCoin":
				softCoin = int.Parse(node.InnerText);
				break;
			case "vGoods":
				XmlNode randomAttr = node.Attributes.GetNamedItem("random");
				if (randomAttr != null) {
					// Only the exact string "true" sets the flag; any other value, such as "True",
					// clears it.
					isVGoodsRandom = randomAttr.Value == "true";
				}

				string vGoodsInnerText = node.InnerText;
				if (!string.IsNullOrEmpty(vGoodsInnerText)) {
					// The text is a flat list of name,count pairs, so "gem,2,key,1" becomes {gem:
					// 2, key: 1}. A single value leaves vGoods null, while a non-numeric count, an
					// odd number of values or a repeated name makes the parse throw.
					string[] vGoodsValues = vGoodsInnerText.Split(',');

					int vGoodsValuesLength = vGoodsValues.Length;
					if (vGoodsValuesLength > 1) {
						vGoods = new Dictionary<string, int>(vGoodsValuesLength / 2);
						for (int i = 0; i < vGoodsValuesLength; i += 2) {
							vGoods.Add(vGoodsValues[i], int.Parse(vGoodsValues[i + 1]));
						}
					}
				}
				break;
			}
		}
	}
}
