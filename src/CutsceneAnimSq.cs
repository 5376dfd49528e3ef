/*
 * Drives an Animation component through a list of named clips, one per sequence step. Blend times,
 * start frames and hold frames sit in arrays that run parallel to the clip list. OnBeginSequence
 * poses the model on the first clip, PlayNextSequence cross-fades into the clip for a step, and
 * Update freezes that clip once it reaches its hold frame.
 */
using UnityEngine;

public class CutsceneAnimSq : CutsceneSq
{
	public string[] m_animationList;

	public float[] m_blendTime;

	public int[] m_startFrames;

	public int[] m_holdFrames;

	protected AnimationState m_playingAnim;

	/// <summary>
	/// Each array the source has is cloned, so later edits to one instance do not show up in the
	/// other; a null source array keeps this instance's current one.
	/// </summary>
	public void CopyPlayList(CutsceneAnimSq p_source)
	{
		if (p_source.m_animationList != null)
		{
			this.m_animationList = (string[])p_source.m_animationList.Clone();
		}
		if (p_source.m_blendTime != null)
		{
			this.m_blendTime = (float[])p_source.m_blendTime.Clone();
		}
		if (p_source.m_sequenceTime != null)
		{
			this.m_sequenceTime = (float[])p_source.m_sequenceTime.Clone();
		}
		if (p_source.m_startFrames != null)
		{
			this.m_startFrames = (int[])p_source.m_startFrames.Clone();
		}
		if (p_source.m_holdFrames != null)
		{
			this.m_holdFrames = (int[])p_source.m_holdFrames.Clone();
		}
	}

	public override bool CanPlay()
	{
		return base.CanPlay() && this.m_animationList != null && this.m_sequenceTime != null && base.animation != null;
	}

	protected override void OnBeginSequence()
	{
		base.OnBeginSequence();
		if (this.m_animationList.Length <= 0)
		{
			return;
		}
		// Rewind, Play, Sample and Stop leave the model in the first clip's starting pose without
		// that clip running.
		base.animation.Rewind();
		base.animation.Play(this.m_animationList[0]);
		base.animation.Sample();
		base.animation.Stop();
	}

	protected override void PlayNextSequence(int p_index)
	{
		base.PlayNextSequence(p_index);
		// If there is no blend array, or it is shorter than the step index, the blend falls back
		// to 0.3 seconds.
		float fadeLength = (this.m_blendTime == null || this.m_blendTime.Length <= p_index) ? 0.3f : this.m_blendTime[p_index];
		if (base.animation[this.m_animationList[p_index]] != null)
		{
			Dbg.Log("CutsceneAnimSq - Playing animation '" + this.m_animationList[p_index] + "'", Dbg.NBLogType.COMMON_LOG);
			this.m_playingAnim = base.animation.CrossFadeQueued(this.m_animationList[p_index], fadeLength, QueueMode.PlayNow);
			this.m_playingAnim.speed = 1f;
			if (this.m_startFrames != null && p_index < this.m_startFrames.Length)
			{
				this.m_playingAnim.SetFrame(this.m_startFrames[p_index]);
			}
		}
		else
		{
			Dbg.LogWarn("Animation '" + this.m_animationList[p_index] + "'is not avialable", Dbg.NBLogType.COMMON_WARNING);
		}
	}

	protected override void Update()
	{
		base.Update();
		if (!this.CanPlay())
		{
			return;
		}
		// Hold data for the clip in progress is read at m_index - 1, and a negative hold frame
		// turns holding off for that step.
		int currentStep = this.m_index - 1;
		if (this.m_playingAnim != null && this.m_holdFrames != null && currentStep >= 0 && currentStep < this.m_holdFrames.Length && this.m_holdFrames[currentStep] >= 0)
		{
			int frame = this.m_playingAnim.GetFrame();
			if (frame >= this.m_holdFrames[currentStep])
			{
				// With a hold frame of 40, a reported frame of 42 is pulled back to 40 and the
				// speed is set to 0; Sample applies that pose at once.
				this.m_playingAnim.SetFrame(this.m_holdFrames[currentStep]);
				this.m_playingAnim.speed = 0f;
				base.animation.Sample();
			}
		}
	}
}
