/*
 * Holds the sprites, material items and particle systems of a fusion effect that FusionLevelup
 * fills in and plays.
 */
using UnityEngine;

public class FusionFX : MonoBehaviour {

  public UISprite[] otherSprites = new UISprite[6];
  public UISprite[] otherFrames = new UISprite[6];
  public UISprite baseSprite;
  public UISprite baseFrame;
  public UISprite newItemSprite;

  public FusionMaterialItem baseItem;
  public FusionMaterialItem[] items;

  public ParticleSystem[] specialEffects;


  void Awake () {
    // Collects every ParticleSystem under this object, replacing any list assigned in the
    // inspector.
    specialEffects = this.transform.GetComponentsInChildren<ParticleSystem>();
  }

  // Use this for initialization
  void Start () {
  }

  // Update is called once per frame
  void Update () {
  }

  /// <summary>
  /// Copies the new item's atlas and sprite onto the base sprite, but only when both sprites are
  /// set.
  /// </summary>
  void OnFlash() {
    if(this.baseSprite && this.newItemSprite) {
      this.baseSprite.atlas = this.newItemSprite.atlas;
      this.baseSprite.spriteName = this.newItemSprite.spriteName;
    }
  }

  /// <summary>
  /// Turns emission on or off for every collected particle system.
  /// </summary>
  public void EnableAllParticleEffect(bool p_enable) {
    foreach(var p_ep in specialEffects) {
      p_ep.enableEmission = p_enable;
    }
  }
}
