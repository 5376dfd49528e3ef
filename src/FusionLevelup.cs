/*
 * Plays a fusion result sequence. It spawns a FusionFX, shows the base item, the materials and the
 * result, waits through the effect animation and pops a success sprite. It then counts the XP bar
 * up from the base item's XP to the result item's, across any level-ups. The evt setter must
 * receive the items before the object is enabled, because OnEnable runs Init, which resets and
 * starts PlayFX only when a result item is set. A tap or click sets needToSkip, which shortens
 * every wait and jumps the bar to its final values.
 */
using System.Collections.Generic;
using System.Collections;

using UnityEngine;

public class FusionLevelup : MonoBehaviour {
  public FusionFX m_fxPrefab;
  public UISprite m_spriteSuccess;

  public ItemInfo m_itemInfo;
  public UILabel m_labelXp;
  public UISlider m_sliderXp;
  public UILabel m_labelXpPercent;
  public GameObject m_groupXp;
  public UISprite m_spriteXpFlash;

  public Component eventTarget;

  private ItemDetails m_baseItem = ItemManager.s_NULL_DATA;
  private ItemDetails m_resultItem;
  private List<ItemDetails> m_otherItems;

  private FusionFX m_fx;
  /// <summary>
  /// True while PlayFX runs, so that Init does not start a second sequence.
  /// </summary>
  private bool m_playing = false;

  /// <summary>
  /// Set by Update on input and checked by every wait loop; cleared when PlayFX starts and after
  /// the skip has been applied.
  /// </summary>
  private bool needToSkip = false;

  public FusionEvent evt {
    set{
      this.m_baseItem = value.baseItem;
      this.m_otherItems = value.otherItems;
      this.m_resultItem = value.resultItem;
    }
  }

  void OnEnable(){
    Init();
  }

  void OnDisable(){
    Reset();
  }

  float timeCounter;

	/// <summary>
	/// Any mouse press or touch while an effect exists jumps its Anim_Fusion to the end and stops
	/// particle emission.
	/// </summary>
	void Update () {
    if(Input.GetMouseButtonDown(0) || Input.touchCount>0){
      if(m_fx != null){
        m_fx.animation["Anim_Fusion"].normalizedTime = 1f;
        needToSkip = true;
        m_fx.EnableAllParticleEffect(false);
      }
    }
	}

  private void Init() {
    Reset();

    if(!m_playing && m_resultItem!=null){
      StartCoroutine(PlayFX());
    }
  }

  /// <summary>
  /// Hides the success sprite, clears the info view with alpha 0 and its collider off, empties and
  /// collapses the XP group, and destroys any spawned effect.
  /// </summary>
  private void Reset() {

    StopCoroutine("PlayFX");
    m_playing = false;

    m_spriteSuccess.enabled = false;
    m_itemInfo.ShowItem(ItemManager.s_NULL_DATA, true, true);
    m_itemInfo.alpha = 0f;
    m_itemInfo.collider.enabled = false;

    m_sliderXp.sliderValue = 0f;
    m_groupXp.transform.localScale = Vector3.zero;

    if(m_fx && m_fx.gameObject) {
      Destroy(m_fx.gameObject);
    }
  }

  IEnumerator PlayFX() {
    m_playing = true;
    needToSkip = false;
    timeCounter = 0f;
    // spawn the fx
    m_fx = (FusionFX)Instantiate(m_fxPrefab, this.transform.position, Quaternion.identity);
    m_fx.transform.parent = this.transform;
    m_fx.transform.localScale = Vector3.one;
    m_fx.transform.localPosition = Vector3.zero;

    // setup the fusion materials
    if(m_baseItem != null) {
      m_fx.baseSprite.atlas = m_baseItem.BGAtlas;
      m_fx.baseSprite.spriteName = m_baseItem.BGSpriteName;
      m_fx.baseItem.ShowItemTierStars(m_baseItem);
      m_fx.baseFrame.spriteName = m_baseItem.ElementSprite;
    }
    if(m_resultItem != null) {
      ItemDetails item = InventoryManager.Instance.GetByDBID(m_resultItem.DB_ID);
      if(item!=null && m_fx.newItemSprite!=null){
        m_fx.newItemSprite.atlas = item.BGAtlas;
        m_fx.newItemSprite.spriteName = item.BGSpriteName;
      }
    }

    // Material slots beyond the number of other items are deactivated; for example, 2 items in a
    // 6-slot effect hide slots 2 to 5.
    if(this.m_otherItems != null) {
      int otherCount = this.m_otherItems.Count;
      int i, maxItems = m_fx.items.Length;
      
      for(i=otherCount; i < maxItems; i++) {
        m_fx.items[i].gameObject.SetActiveRecursively(false);
      }

      for(i=0; i<otherCount; i++) {
        m_fx.otherSprites[i].atlas = this.m_otherItems[i].BGAtlas;
        m_fx.otherSprites[i].spriteName = this.m_otherItems[i].BGSpriteName;
        m_fx.otherFrames[i].spriteName = this.m_otherItems[i].ElementSpriteSmall;
        m_fx.items[i].ShowItemTierStars(m_otherItems[i]);
      }
    }

    // Waits one frame, then scales each path node of every material item by GLOBAL.UI_SCALE_FACTOR
    // and shifts it by this object's position.
    yield return null;
    foreach( FusionMaterialItem go in m_fx.items ) {
      iTweenPath tween = go.GetComponent<iTweenPath>();
      int pathCount = tween.nodes.Count;
      for( int i = 0; i < pathCount; i++ ) {
        tween.nodes[i] *= GLOBAL.UI_SCALE_FACTOR;
        tween.nodes[i] += transform.position;
      }
    }

    // sound
    SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_fusion_activation" , 0.5f);

    // The two waits split the effect clip 60/40. For example, a 2 second clip waits 1.2 s, plays
    // the bar-fill sound, then waits 0.8 s. With needToSkip set, each loop ends on its next frame
    // and the sounds are skipped.
    float waitTime = m_fx.animation.clip.length * 0.6f;
    while(timeCounter < waitTime)
    { 
      if(needToSkip){
        timeCounter = waitTime;
      }

      timeCounter += Time.deltaTime;
      yield return null;
    }

    if(!needToSkip) {
      SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_progression_bar_fill" , 0.5f);
    }

    timeCounter = 0f;
    waitTime = m_fx.animation.clip.length * 0.4f;
    while(timeCounter < waitTime)
    { 
      if(needToSkip){
        timeCounter = waitTime;
      }

      timeCounter += Time.deltaTime;
      yield return null;
    }

    if(!needToSkip) {
      SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_fusion_complete" , 0.5f);
    }

    // show success
    m_spriteSuccess.enabled = true;

    // The sprite's authored scale is saved, set to zero, and tweened back over 0.25 s for a
    // pop-in.
    Vector3 toScale = m_spriteSuccess.transform.localScale;

    m_spriteSuccess.transform.localScale = Vector3.zero;
    iTween.ScaleTo(m_spriteSuccess.gameObject, iTween.Hash(
      "scale", toScale,
      "time", 0.25f,
      "easetype", iTween.EaseType.easeOutBack
    ));

    timeCounter = 0f;
    waitTime = 0.5f;
    while(timeCounter < waitTime)
    { 
      if(needToSkip){
        timeCounter = waitTime;
      }

      timeCounter += Time.deltaTime;
      yield return null;
    }

    // reset the result
    m_itemInfo.ShowItem(m_baseItem, false, true, true);
    m_itemInfo.m_level.text = "LVL " + m_baseItem.Level + "/" + m_baseItem.MaxLevelInTier;
    // XP is shown as a fraction of xpToLevelUp; for example, 30 of 120 gives 0.25 and 25 %.
    float oldXpUnitPercent = (float)m_baseItem.XP/(float)m_baseItem.fusion.xpToLevelUp;
    m_labelXpPercent.text = (int)(oldXpUnitPercent * 100) + " %";
    m_sliderXp.sliderValue = oldXpUnitPercent;

    // show the item info and xp bar
    StartCoroutine(FadeInItemInfo(0.5f));
    iTween.ScaleTo(m_groupXp, iTween.Hash(
      "scale", Vector3.one,
      "time", 0.5f,
      "easetype", iTween.EaseType.easeInOutBack
    ));


    // count up the item
    int levelUps = m_resultItem.Level - m_baseItem.Level;
    float resultXpUnitPercent = ((float)m_resultItem.XP/(float)m_resultItem.fusion.xpToLevelUp);

    float myXp = oldXpUnitPercent * 100;
    float targetXp = resultXpUnitPercent * 100;
    float countDuration = 1.5f;
    // Per-frame step in percent. With fixedDeltaTime 0.02 it is about 1.33, so a full bar takes 75
    // frames.
    float dx = 100f * Time.fixedDeltaTime / countDuration;

    int myLevel = m_baseItem.Level;
    int endLevel = m_resultItem.Level;
    Dbg.LogWarn("levelups = "+levelUps+", s = "+resultXpUnitPercent+", targetXp = "+targetXp+", myXp = "+myXp ,Dbg.NBLogType.COMMON_WARNING);
    int counter = 0;
    // counter counts completed level-ups. When the bar reaches 100 before the last level, it wraps
    // to 0 and counter rises. On the last level it stops at targetXp, and counter passes levelUps
    // to end the loop. Example: 40 % with two level-ups to 25 % fills to 100, wraps, fills again,
    // wraps, then stops at 25.
    while(counter<=levelUps) {
      yield return null;
      myXp += dx;

      if(counter == levelUps && myXp>targetXp) {
        myXp = targetXp;
        counter ++;
      }

      float val = myXp / 100f;
      m_sliderXp.sliderValue = val;
      m_labelXpPercent.text = (int)(val*100)+" %";

      if(needToSkip){
        break;
      }

      SetFlashXpBarAlphaValue(val, counter);

      if(val>=1f && counter<levelUps){
        myXp = 0f;
        m_sliderXp.sliderValue = 1f;
        m_labelXpPercent.text = "100 %";
       // Passes the reached level over the end level as the comparison ratio; for example,
       // reaching level 4 of 5 passes 0.8.
       m_itemInfo.ShowItemVsOld(m_resultItem, m_baseItem, (float)(myLevel+counter+1)/(float)endLevel);
        m_itemInfo.m_level.text = "LVL " + myLevel+"/"+m_baseItem.MaxLevelInTier +
          NBColorTags.TAG_GREEN + "->LVL " + NBColorTags.TAG_GREEN + (myLevel+counter+1)+"/"+m_baseItem.MaxLevelInTier +
          NBColorTags.TAG_END;
          counter ++;

        yield return null;
      }
    }

    // A skip breaks out mid-count, so the final bar value, percent and level text are written
    // here.
    if(needToSkip){
      m_itemInfo.ShowItemVsOld(m_resultItem, m_baseItem, 1f);
      m_sliderXp.sliderValue = resultXpUnitPercent;
      m_labelXpPercent.text = (int)(targetXp)+" %";

      if(levelUps>0) {
        m_itemInfo.m_level.text = "LVL " + myLevel +"/"+m_baseItem.MaxLevelInTier+
          NBColorTags.TAG_GREEN+ "->LVL " + endLevel+"/"+m_baseItem.MaxLevelInTier +
          NBColorTags.TAG_END;
      } else {
        m_itemInfo.m_level.text = "LVL " + myLevel + "/" + m_baseItem.MaxLevelInTier;
      }

      needToSkip = false;
    }

    // Restores the flash alpha, label scale and colour that SetFlashXpBarAlphaValue may have
    // changed.
    m_spriteXpFlash.alpha = 0;
    m_itemInfo.m_level.cachedTransform.localScale = Vector3.one * 30;
    m_itemInfo.m_level.color = Color.white;

    m_playing = false;
    Messenger.Invoke("fusion_show_result");
    m_itemInfo.collider.enabled = true;

  }

  /// <summary>
  /// Fades the info view from 0 to 1, stepping by fixedDeltaTime each frame. It sets 1 at the end
  /// because the last step can stop short.
  /// </summary>
  IEnumerator FadeInItemInfo(float duration) {
    float fadeTime = 0;
    while(fadeTime<=duration) {
      yield return null;
      m_itemInfo.alpha = Mathf.Lerp(0f, 1f, fadeTime/duration);
      fadeTime += Time.fixedDeltaTime;
    }
    m_itemInfo.alpha = 1;

  }

  /// <summary>
  /// In the top 5 % of the bar, brightens the flash and enlarges and yellows the level label. After
  /// at least one level-up, it fades these back out in the bottom 5 %. Example: val 0.975 gives
  /// alpha 0.5 and label scale 33; val 0.02 after a level-up gives alpha 0.6 and scale 33.6.
  /// </summary>
  void SetFlashXpBarAlphaValue(float val, int k) {
    if(val>=0.95f){
      float tempNow = (val - 0.95f) / (1f - 0.95f);
      m_spriteXpFlash.alpha = tempNow;
      m_itemInfo.m_level.cachedTransform.localScale = Vector3.one * (30 * (1f + tempNow * 0.2f));
      m_itemInfo.m_level.color = Color.Lerp(Color.white, Color.yellow, tempNow);
    }else if(k>=1 && val<=(1f - 0.95f)){
      float tempNow = val / (1f - 0.95f);
      float result = 1f - tempNow;
      m_spriteXpFlash.alpha = result;
      m_itemInfo.m_level.cachedTransform.localScale = Vector3.one * (30 * (1f + result * 0.2f));
      m_itemInfo.m_level.color = Color.Lerp(Color.white, Color.yellow, result);
    }else{
      m_spriteXpFlash.alpha = 0f;
      m_itemInfo.m_level.cachedTransform.localScale = Vector3.one * 30;
      m_itemInfo.m_level.color = Color.white;
    }
  }
}
