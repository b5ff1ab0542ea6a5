using UnityEngine;

/// <summary>
/// The game scene's sound manager: the named one-shot sounds, plus the game's sounds that come in
/// variants, one picked at random each time.
/// </summary>
public class GameSoundManager : SoundManager
{
	public AudioClip[] slashWrongSounds;
	public AudioClip[] ironCollideSounds;
	public AudioClip[] bossHitSounds;
	public AudioClip[] bossDefeatSounds;

	public void PlaySlashWrong()
	{
		PlayRandom(slashWrongSounds);
	}

	public void PlayIronCollide()
	{
		PlayRandom(ironCollideSounds);
	}

	public void PlayBossHitSound()
	{
		PlayRandom(bossHitSounds);
	}

	public void PlayBossDefeatSound()
	{
		PlayRandom(bossDefeatSounds);
	}

	private void PlayRandom(AudioClip[] clips)
	{
		if (clips != null && clips.Length > 0)
		{
			Play(clips[Random.Range(0, clips.Length)]);
		}
	}
}
