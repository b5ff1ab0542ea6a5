/*
 * Fills one leaderboard row from a score entry. It writes the rank, then places the name and score
 * labels at one shared x just right of the rank text. It then loads the avatar and hands the row
 * to the scroller through the base Init.
 */
using UnityEngine;
using TMPro;
using iSlash;
using Ixtefen;

public class LeaderboardItem : ScrollerItem
{
	#region Linked Objects

	[Header("Linked Object")]
	public PlayerAvatar playerAvatar;
	public TextMeshPro labelNumber;
	public TextMesh labelName;
	public TextMeshPro labelScore;

	#endregion

	public void Init(SocialManager.ScoreEntry scoreEntry, Scroller scroller)
	{
		// When rank is null the label keeps whatever text it already had.
		if (scoreEntry.rank != null) labelNumber.text = scoreEntry.rank.ToString();

		// Both labels below start 0.1 units past the right end of the rank text, so a wider rank
		// such as 100 pushes the name and score right together.
		float startPositionX = Ixtefen.Utils.GetTextWidth(labelNumber, true) + labelNumber.transform.localPosition.x + 0.1f;

		Transform tr;
		Vector3 pos;

		// Name
		tr = labelName.transform;
		pos = tr.localPosition;
		pos.x = startPositionX;
		tr.localPosition = pos;
		labelName.text = Ixtefen.StringUtils.TrimPlayerName(scoreEntry.displayName, 10);

		// Score
		tr = labelScore.transform;
		pos = tr.localPosition;
		pos.x = startPositionX;
		tr.localPosition = pos;
		labelScore.text = scoreEntry.score.ToString();

		// Avatar
		playerAvatar.Init(scoreEntry.facebookId, 57, 57);

		// init
		base.Init(new Vector2(0.85f, 0.0f), scroller);
	}
}
