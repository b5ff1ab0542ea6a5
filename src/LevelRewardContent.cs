using UnityEngine;
using System.Collections.Generic;
using I2.Loc;

/// <summary>
/// The reward a level gives once: its coins and boosters, shown in a row of icons. The reward is
/// collected when the popup opens; "Collect" closes it.
/// </summary>
public class LevelRewardContent : PopupContent {

	[Header("Linked Objects")]
	public ItemBuyPopupIcon[] icons;
	public StandardButton buttonCollect;
	public float iconSpace = 1.3f;

	[Header("Sprites")]
	public Sprite hardCoinSprite;
	public Sprite softCoinSprite;
	public List<BoosterSpriteItem> boosterSprites;

	private int iconCount;

	public void Init(RewardData rewardData) {
		popup.SetTitleText(LocalizationManager.GetTermTranslation("LEVEL_COMPLETE/REWARDS"));
		buttonCollect.text = LocalizationManager.GetTermTranslation("BUTTON/COLLECT");

		iconCount = 0;
		if (rewardData.hardCoin > 0) {
			AddIcon(hardCoinSprite, rewardData.hardCoin);
		}
		if (rewardData.softCoin > 0) {
			AddIcon(softCoinSprite, rewardData.softCoin);
		}
		if (rewardData.vGoods != null) {
			foreach (KeyValuePair<string, int> vGood in rewardData.vGoods) {
				BoosterType type = InGameItemKeys.GetBoosterType(vGood.Key);
				if (type != BoosterType.None) {
					AddIcon(BoosterSpriteItem.GetSprite(boosterSprites, type), vGood.Value);
				}
			}
		}
		// The used icons are centred in a row; the others are hidden.
		for (int i = 0; i < icons.Length; i++) {
			icons[i].gameObject.SetActive(i < iconCount);
			icons[i].transform.localPosition = new Vector3((i - (iconCount - 1) * 0.5f) * iconSpace, icons[i].transform.localPosition.y, icons[i].transform.localPosition.z);
		}

		DataManager.Instance.CollectReward(rewardData, "Level Reward");
	}

	private void AddIcon(Sprite sprite, int amount) {
		if (iconCount >= icons.Length) {
			return;
		}
		icons[iconCount].SetIcon(sprite);
		icons[iconCount].SetBadge(new IconBadgeSettings(IconBadgeType.Number, amount));
		iconCount++;
	}

	private void On_ButtonUp(Button button) {
		if (button.buttonName == "Collect") {
			popup.Close();
		}
	}

	public override void OnButtonStatusChanged(bool enabled) {
		buttonCollect.isActive = enabled;
	}
}
