/*
 * Gathers challenges, shuffles them into a play order and serves that order cyclically.
 * FinalizeList must run, with at least one challenge added, before GetChallenge or GetNextBiome
 * read that order.
 */
using System.Collections.Generic;

internal class ChallengeList
{
	public List<Challenge> challenges;

	public List<Challenge> challengesRandomized;

	public int lvl;

	public int proceedIndex;

	public int currentRandomIndex;

	public int challengesSpawned;

	public ChallengeList(int lvl)
	{
		challenges = new List<Challenge>();
	}

	public Challenge GetChallenge()
	{
		// Wraps to the start after the last entry; with three entries, index 2 returns the third
		// and resets to 0.
		Challenge result = challengesRandomized[currentRandomIndex];
		currentRandomIndex++;
		if (currentRandomIndex >= challengesRandomized.Count)
		{
			currentRandomIndex = 0;
		}
		challengesSpawned++;
		return result;
	}

	public BiomeType GetNextBiome()
	{
		// Peeks at what the next GetChallenge call returns, without advancing.
		return challengesRandomized[currentRandomIndex].biome;
	}

	public bool CheckProceed()
	{
		// The count never resets on wrap, so proceedIndex 5 over three challenges is met on the
		// fifth call.
		if (challengesSpawned >= proceedIndex)
		{
			return true;
		}
		return false;
	}

	public void AddChallenge(System.Action action, System.Action prepAction, string title, float titleDelay, int specialParameter = -1, BiomeType biome = BiomeType.None, int priority = 0)
	{
		Challenge item = new Challenge(action, prepAction, title, titleDelay, specialParameter, biome, priority);
		challenges.Add(item);
	}

	public void AddChallengeDEBUG(System.Action action, System.Action prepAction, string title, float titleDelay, int specialParameter = -1, BiomeType biome = BiomeType.None, int priority = 0)
	{
	}

	public void FinalizeList(int proceedIndex)
	{
		this.proceedIndex = proceedIndex;
		challengesRandomized = new List<Challenge>();
		List<Challenge> list = new List<Challenge>();
		list.AddRange(challenges);
		// Draws without replacement from a copy, leaving challenges unchanged.
		while (list.Count > 0)
		{
			Challenge item = list.RandomItem();
			challengesRandomized.Add(item);
			list.Remove(item);
		}
		if (GameInfo.survivalType != SurvivalType.Random)
		{
			// Descending priority: priorities 0, 2, 1 become 2, 1, 0.
			challengesRandomized.Sort((Challenge challengeA, Challenge challengeB) => challengeB.priority.CompareTo(challengeA.priority));
		}
	}
}
