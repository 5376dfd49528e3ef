/*
 * Rewards tutorial that runs after the first combat. It sends the "pet_anim_start" and
 * "pet_anim_end" keys to TryAdvance when the reward pet animation starts and finishes.
 * ShowEggAnimation hides the subtitle and plays the current DungeonCompletePanel. End reports the
 * tutorial as complete with the Rewards state.
 */
using System;
using UnityEngine;

// First Rewards Tutorial Script
// Walks players through the rewards shown after the first combat.

public class FirstRewardsTutorial : Tutorial
{
	protected override void OnEnable()
	{
		base.OnEnable();
		Messenger.AddListener("rewards_pet_anim_started", OnPetAnimStarted);
		Messenger.AddListener("rewards_pet_anim_completed", OnPetAnimCompleted);
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		Messenger.RemoveListener("rewards_pet_anim_started", OnPetAnimStarted);
		Messenger.RemoveListener("rewards_pet_anim_completed", OnPetAnimCompleted);
	}

	public override void Start()
	{
		base.Start();
	}

	////////////////////////////////////////////////////////////////////////////
	/// Trigger callbacks.
	private void OnItemAnimCompleted()
	{
	}

	private void OnPetAnimStarted()
	{
		TryAdvance("pet_anim_start");
	}

	private void OnPetAnimCompleted()
	{
		TryAdvance("pet_anim_end");
	}

	////////////////////////////////////////////////////////////////////////////
	/// Action Delegates
	public override void ShowSubtitle(Action action)
	{
		base.ShowSubtitle(action);
	}

	private void ShowEggAnimation()
	{
		HideSubtitle();

		// The current panel must be a DungeonCompletePanel for Play to run.
		DungeonCompletePanel panel = MainMenu.Instance.currScreen.currentPanel as DungeonCompletePanel;
		panel.Play();
	}

	private void End()
	{
		HideSubtitle();
		Dbg.Log("--- TUTORIAL END --- ", Dbg.NBLogType.COMMON_LOG);

		Messenger<Tutorial.State>.Invoke("tutorial_completed", Tutorial.State.Rewards);
	}
}
