/*
 * Shows the amount of energy collected from friends on a badge. It reads
 * DataManager.collectedEnergyCount at Start and again whenever a friend sends energy. Only changes
 * to the number trigger the Animator's Bounce, and the first value is set without animation.
 */
using UnityEngine;

public class MessagesContentCollectedEnergy : MonoBehaviour {
    private DataManager dataManager;
    private Animator animator;
    private int energyCount;
    
    [Header("Linked Objects")]
    public NumberBadge badge;
    public SpriteRenderer fx;
    
    private void Awake() {
        dataManager = DataManager.Instance;
        animator = GetComponent<Animator>();
    }
    
    private void Start() {
        badge.color = new Color(0, 0, 0, 0.55f);
        ChangeCount(dataManager.collectedEnergyCount, false);
    }
    
    /// <summary>
    /// energyCount starts at 0, so a starting count of 0 leaves the badge number unset.
    /// </summary>
    private void ChangeCount(int anEnergyCount, bool withAnimation = true) {
        if (energyCount == anEnergyCount) {
            return;
        }
        
        energyCount = badge.number = anEnergyCount;
        
        if (withAnimation) {
            animator.SetTrigger("Bounce");
        }
    }
    
    /// <summary>
    /// The event's count argument is not used; the total is read again from DataManager.
    /// </summary>
    private void OnEnergyReceivedFromFriend(int count) {
        ChangeCount(dataManager.collectedEnergyCount);
    }
    
    #region Event Subscription
    
    private void OnEnable() {
        EventManager.OnEnergyReceivedFromFriend += OnEnergyReceivedFromFriend;
    }

    private void OnDisable() {
        UnregisterEvents();
    }
    
    private void OnDestroy() {
        UnregisterEvents();
    }
    
    private void UnregisterEvents() {
        EventManager.OnEnergyReceivedFromFriend -= OnEnergyReceivedFromFriend;
    }
    
    #endregion
}
