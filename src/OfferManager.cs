/*
 * Manages the starter pack offer as a lazily created singleton. It reads offer state from
 * DataManager, keeps one timer named "StarterPack" registered with MainTimer, and raises
 * StarterPackStatusChanged when an offer appears or goes away. The constructor subscribes to
 * expiry, user-change and user-data-change events, then restores the timer for an offer that is
 * still running. An offer counts as current while the user has not spent money, a stored offer id
 * other than -1 exists, and that offer's start time plus its lifetime is still in the future.
 */
using UnityEngine;
using Ixtefen;

public class OfferManager {

	// #region Singleton

    private static OfferManager _instance = null;
    private static readonly object padlock = new object();
    
    /// <summary>
    /// Every read takes the lock, so only one instance is created even when several threads read
    /// Instance at once.
    /// </summary>
    public static OfferManager Instance {
        get {
            lock (padlock) {
                if (_instance == null) {
	                _instance = new OfferManager();
                }
	            return _instance;
            }
        }
    }

	// #endregion

	DataManager dataManager;
	MainTimer mainTimer;

	StarterPackTimer _starterPackTimer;

	/// <summary>
	/// True only while a timer exists, that timer has not reported time up, and the stored offer
	/// has not outlived its lifetime by the clock.
	/// </summary>
	public bool isStarterPackOfferActive {
		get {
			return _starterPackTimer != null && !_starterPackTimer.isTimeUp && HasCurrentStarterPack();
		}
	}

	public StarterPackTimer starterPackTimer {
		get {
			return _starterPackTimer;
		}
	}

	public OfferManager () {
		dataManager = DataManager.Instance;
		mainTimer = MainTimer.Instance;

		EventManager.OnStarterPackExpired += OnStarterPackOfferExpired;
		EventManager.OnUserChanged += OnUserChanged;
		EventManager.OnUserDataChanged += OnUserDataChanged;

		InitStarterPack();
	}
		
	private void InitStarterPack()
	{
		if (dataManager.userDidSpendMoney) {
			return;
		}

		if (HasCurrentStarterPack()) {
			// Reuses a timer MainTimer already holds under this name instead of adding a second
			// one.
			_starterPackTimer = (StarterPackTimer) mainTimer.GetTimer("StarterPack");
			if (_starterPackTimer == null) {
				// The end time is the start plus the lifetime: a start of 1000 with a lifetime of
				// 86400 gives an end of 87400 seconds.
				_starterPackTimer = CreateStarterPackTimer(dataManager.starterPackStartTime + dataManager.starterPackSettings.lifetime, dataManager.starterPackCurrentOfferId);
				mainTimer.Add(_starterPackTimer);
			}
		}
	}

	private StarterPackTimer CreateStarterPackTimer (long endTime, int starterPackId)
	{
		return new StarterPackTimer("StarterPack", endTime, starterPackId);
	}

	private void OnStarterPackOfferExpired (int starterPackId)
	{
		_starterPackTimer = null;
	}

	/// <summary>
	/// Returns the next offer id only when four conditions hold: no timer is running, the id exists
	/// in offerLevels, the last finished level has reached that id's threshold, and the cooldown
	/// after the previous offer has passed. Otherwise it returns -1.
	/// </summary>
	public int GetStarterPackOfferIdForSuggets ()
	{	
		if (!dataManager.userDidSpendMoney) {
			StarterPackSettings settings = dataManager.starterPackSettings;

			int nextOfferId = dataManager.starterPackCurrentOfferId + 1;

			// Example: with a current id of 0, offerLevels {5, 15} and lastFinishedLevel 15, the
			// next id is 1. It qualifies once startTime + lifetime + minTimeBetweenOffers is
			// earlier than now.
			if (_starterPackTimer == null
		    	&& nextOfferId < settings.offerLevels.Length
		    	&& dataManager.lastFinishedLevel >= settings.offerLevels[nextOfferId]
		    	&& dataManager.starterPackStartTime + settings.lifetime + settings.minTimeBetweenOffers < Ixtefen.Utils.GetGMTInSeconds()) {
				return nextOfferId;
			}
		}

		return -1;
	}

	public void SetCurrentStarterPackId (int id) 
	{
		// Setting the same id again is ignored, which keeps the existing start time and timer.
		if (dataManager.starterPackCurrentOfferId == id) {
			return;
		}

		long time = Ixtefen.Utils.GetGMTInSeconds();

		dataManager.starterPackCurrentOfferId = id;
		dataManager.starterPackStartTime = time;

		// The old timer is removed before the new one is added, so this path leaves one starter
		// pack timer in MainTimer.
		if (_starterPackTimer != null) {
			mainTimer.Remove(_starterPackTimer);	
		}
		_starterPackTimer = CreateStarterPackTimer (time + dataManager.starterPackSettings.lifetime, id);
		mainTimer.Add(_starterPackTimer);
	}

	public void StarterPackPurchased ()
	{
		if (_starterPackTimer != null) {
			mainTimer.Remove(_starterPackTimer);
			_starterPackTimer = null;
		}

		// The guard means a repeated call only clears the timer; the ids move and the status event
		// fires once.
		if (!dataManager.starterPackPurchased) {
			dataManager.starterPackPurchased = true;
			dataManager.starterPackPurchasedOfferId = dataManager.starterPackCurrentOfferId;
			// -1 marks "no current offer", which HasCurrentStarterPack checks.
			dataManager.starterPackCurrentOfferId = -1;

			EventManager.StarterPackStatusChanged(false);
		}
	}

	public string GetStarterPackName (int id)
	{
		// Id 0 maps to the first pack name; every other id, including -1, maps to the second.
		return (id == 0) ? "StarterPack" : "StarterPack2nd";
	}

	public string GetStarterPackName (string unibillId)
	{
		// Only the first purchase key maps to the first pack name; any other key maps to the
		// second.
		return (unibillId == StarterPack.purchaseKeys[0]) ? "StarterPack" : "StarterPack2nd";
	}

	private bool HasCurrentStarterPack () {
		return !dataManager.userDidSpendMoney && dataManager.starterPackCurrentOfferId != -1 && dataManager.starterPackStartTime + dataManager.starterPackSettings.lifetime > Ixtefen.Utils.GetGMTInSeconds();
	}

	/// <summary>
	/// For a current offer, this always rebuilds the timer from the new user's stored values and
	/// replaces any old one. Without a current offer, it drops the timer, and reports false only if
	/// a timer existed.
	/// </summary>
	private void OnUserChanged (string playerId, UserData userData)
	{
		if (HasCurrentStarterPack()) {
			if (_starterPackTimer != null) {
				mainTimer.Remove(_starterPackTimer);
			}
			_starterPackTimer = CreateStarterPackTimer(dataManager.starterPackStartTime + dataManager.starterPackSettings.lifetime, dataManager.starterPackCurrentOfferId);
			mainTimer.Add(_starterPackTimer);
			EventManager.StarterPackStatusChanged(true);
		} else {
			if (_starterPackTimer != null) {
				mainTimer.Remove(_starterPackTimer);
				_starterPackTimer = null;
				EventManager.StarterPackStatusChanged(false);
			}
		}
	}

	private void OnUserDataChanged (UserData userData)
	{
		// Unlike OnUserChanged, an existing timer is kept here. When no offer is current, this is
		// the path that picks the next offer.
		if (HasCurrentStarterPack()) {
			if (_starterPackTimer == null) {
				_starterPackTimer = CreateStarterPackTimer(dataManager.starterPackStartTime + dataManager.starterPackSettings.lifetime, dataManager.starterPackCurrentOfferId);
				mainTimer.Add(_starterPackTimer);
				EventManager.StarterPackStatusChanged(true);
			}

		} else {

			int nextOfferId = GetStarterPackOfferIdForSuggets();
			if (nextOfferId == -1) {
				if (_starterPackTimer != null) {
					mainTimer.Remove(_starterPackTimer);
					_starterPackTimer = null;
					EventManager.StarterPackStatusChanged(false);
				}
			} else {
				// SetCurrentStarterPackId stores the new start time and timer before the status
				// event fires.
				SetCurrentStarterPackId(nextOfferId);
				EventManager.StarterPackStatusChanged(true);
			}
		}
	}
}
