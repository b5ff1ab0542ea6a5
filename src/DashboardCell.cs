using UnityEngine;
using TMPro;

/// <summary>
/// One cell of the Dashboard: an icon and a count (energy, hard coins, soft coins). A tap goes to
/// the Dashboard under the cell's name.
/// </summary>
public class DashboardCell : Button {

	public Transform icon;
	public TextMeshPro label;

	public void SetCount(int count) {
		label.text = count.ToString();
	}
}
