// The rules, branches and error paths the jobs rest on, each path once.
using System.IO;
using Ixtefen;
using UnityEngine;
using Xunit;

/// <summary>
/// Checks DataManager rules and their error paths on a game started without the menu. Each test
/// begins with GameFixture.Start, sets the player's state directly, then drives DataManager or lets
/// EngineHost run frames so that timers, downloads and scene loads can act. The save test starts
/// twice: the second start keeps the save file written between the two starts.
/// </summary>
public class RuleTests
{
	static DataManager Data { get { return DataManager.Instance; } }

	[Fact]
	public void ADamagedSaveFileIsSetAside_AndTheGameStartsAFreshPlayer()
	{
		GameFixture.Start(menu: false);
		Data.softCoin = 70;
		string file = FileUtils.GetFullPath("UserData_" + Data.userData.playerId);
		File.WriteAllText(file, "not a save file");
		// Keeping the save makes this start load the damaged text. The file is set aside under a
		// name ending in _CheckSum_Error, and the game starts a guest player with no coins.
		GameFixture.Start(keepSave: true, menu: false);
		Assert.True(File.Exists(file + "_CheckSum_Error"));
		Assert.Equal(0, Data.softCoin);
		Assert.Equal(UserData.guestPlayerName, Data.userData.playerId);
	}

	[Fact]
	public void ItemCountsAreClamped_AndTheRefillStartsBelowTheCapAndStopsAtIt()
	{
		GameFixture.Start(menu: false);
		InGameItem energy = Data.energyItem;
		// The second argument is the new count, not a step. Here -3 is clamped to 0, and the call
		// returns the change from the starting 5, which is -5. Falling below the cap starts the
		// refill clock.
		Assert.Equal(-5, Data.ChangeInGameItemCount(energy, -3));
		Assert.Equal(0, energy.count);
		Assert.True(energy.fillStartTime > 0);
		// 99 is clamped to the cap of 5, a change of +5. Reaching the cap clears the refill start
		// time, and setting 5 again changes nothing.
		Assert.Equal(5, Data.ChangeInGameItemCount(energy, 99));
		Assert.Equal(0, energy.fillStartTime);
		Assert.Equal(0, Data.ChangeInGameItemCount(energy, 5));

		Data.softCoin = -5;
		Assert.Equal(0, Data.softCoin);
	}

	[Fact]
	public void TooFewCoinsRefuseAPurchase_EnoughCoinsPayForIt()
	{
		GameFixture.Start(menu: false);
		InGameItem bomb = Data.GetInGameItem("Bomb");   // 300 soft coins for 3
		Data.softCoin = 299;
		// 299 coins is one short, so the purchase is refused and the coins and count stay as they
		// were.
		Assert.False(Data.PurchaseInGameItem(bomb, false));
		Assert.Equal(299, Data.softCoin);
		Assert.Equal(3, bomb.count);
		Data.softCoin = 300;
		Assert.True(Data.PurchaseInGameItem(bomb, false));
		Assert.Equal(0, Data.softCoin);
		Assert.Equal(6, bomb.count);
	}

	[Fact]
	public void AutoFillWaitsForAWholePeriod_AndStopsAtTheCap()
	{
		GameFixture.Start(menu: false);
		InGameItem energy = Data.energyItem;
		long now = Utils.GetGMTInSeconds();
		// 1000 seconds is less than one 1800-second period, so nothing is added and the start time
		// is kept.
		Data.userData.SetInGameItem(energy, 2, now - 1000, true);
		Assert.Equal(0, Data.FillInGameItem(energy));
		Assert.Equal(now - 1000, energy.fillStartTime);
		// Four periods would add 4, but only 3 fit under the cap of 5. The fill returns 3 and
		// clears the start time.
		Data.userData.SetInGameItem(energy, 2, now - 4 * 1800, true);
		Assert.Equal(3, Data.FillInGameItem(energy));
		Assert.Equal(5, energy.count);
		Assert.Equal(0, energy.fillStartTime);
	}

	[Fact]
	public void MainTimerTicksTheTimerAfterOneItRemoves()
	{
		GameFixture.Start(menu: false);
		long now = Utils.GetGMTInSeconds();
		var a = new Timer("A", now - 1);
		MainTimer.Instance.Add(a);
		EngineHost.Run(61);
		Assert.True(a.isTimeUp);
		var b = new Timer("B", now - 1);   // behind A, which the next tick removes
		MainTimer.Instance.Add(b);
		EngineHost.Run(61);
		Assert.True(b.isTimeUp);
		// The tick that removes A, which is already up, still reaches B, which was added after it.
		Assert.Null(MainTimer.Instance.GetTimer("A"));
	}

	[Fact]
	public void ARequiredUpdateStopsDownloads_FailedOrBrokenDownloadsKeepTheData()
	{
		GameFixture.Start();
		string served = Path.Combine(Application.persistentDataPath, "settings.bin");
		File.WriteAllText(served, "not encrypted");
		string url = "file://" + served;
		// A minimum forced version of 99.0 raises the update flag, shows the update popup and
		// skips the settings download.
		Data.IngestHandShakeData(new HandShakeData { valid = true, minForceVersion = "99.0", settingsVersionToUse = 14, settingsXmlURL = url });
		EngineHost.Run(10);
		Assert.True(Data.appUpdateRequried);
		Assert.False(Data.hasNewGameSettings);
		Assert.NotNull(Act.Live<AppUpdatePopupContent>());

		Data.IngestHandShakeData(new HandShakeData { valid = true, settingsVersionToUse = 14, settingsXmlURL = url + ".missing" });
		EngineHost.Run(10);
		Assert.False(Data.hasNewGameSettings);

		// The unencrypted file counts as new settings. Loading the main menu then drops it: the
		// flag clears, the file is deleted and the version is 13, not the offered 14.
		Data.IngestHandShakeData(new HandShakeData { valid = true, settingsVersionToUse = 14, settingsXmlURL = url });
		EngineHost.Run(10);
		Assert.True(Data.hasNewGameSettings);
		SceneManager.LoadMainMenu();
		EngineHost.Run(60);
		Assert.False(Data.hasNewGameSettings);
		Assert.Equal(13, Data.settingsVersion);
		Assert.False(File.Exists(FileUtils.GetFullPath("Data/GameSettings_Downloaded")));
	}
}
