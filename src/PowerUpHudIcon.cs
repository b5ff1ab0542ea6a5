/*
 * The shared base for HUD timers and counters; Init sets the GameObject name, which
 * PowerUpController uses to look icons up, along with the icon sprite and the owning controller.
 */
using System;
using UnityEngine;

public class PowerUpHudIcon : MonoBehaviour {

    protected PowerUpController controller;

    [SerializeField]
    protected SpriteRenderer icon;

    [NonSerialized]
    public bool liveWholeLevel;

    protected bool _isActive = true;
    public bool isActive {
        get { return _isActive; }
    }

    /// <summary>
    /// The base size is zero; subclasses return their circle's width for slot spacing.
    /// </summary>
    public virtual Vector3 size {
        get { return Vector3.zero; }
    }

    public void Init(string iconName, Sprite iconSprite, PowerUpController powerUpController) {
        name = iconName;
        icon.sprite = iconSprite;
        controller = powerUpController;
    }

    public virtual void DestroyGameObject() {
        Destroy(gameObject);
    }
}
