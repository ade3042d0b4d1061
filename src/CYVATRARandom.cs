using System;
using UnityEngine;
using DefaultNamespace.General;

/// <summary>
/// Random source that is either reproducible from the level seed or uses Unity's global random.
/// </summary>
public class CYVATRARandom
{
    private System.Random seededRandom;
    private bool isSeed;
    private int currentSeed = 0;

    // isSeeded: If true, uses a fixed seed for reproducibility
    // seedModifier: Allows offsetting the base seed (ignored if isSeeded is false)
    public CYVATRARandom(bool isSeeded = false, int seedModifier = 0)
    {
        isSeed = isSeeded;
        // The level seed is read once here, so later changes to it have no effect on this
        // instance.
        if (isSeeded)
        {
            // Obtain the current level seed or default to 0 if unavailable
            currentSeed = LevelManager.singleton ? LevelManager.singleton.GetCurrentLevelSeed() : 0;
            // Apply the seed modifier if provided
            currentSeed += seedModifier;
            // Seed example: level seed 100 with seedModifier 3 gives seed 103, so the same pair
            // repeats the same sequence.
            seededRandom = new System.Random(currentSeed);
        }
    }

    // Returns a random float between min and max
    public float GetRandom(float minInclusive, float maxInclusive)
    {
        // NextDouble is in [0,1), so in seeded mode maxInclusive itself is never returned.
        if (isSeed)
        {
            // Using System.Random to produce a seeded random value.
            return (float)seededRandom.NextDouble() * (maxInclusive - minInclusive) + minInclusive;
        }
        else
        {
            return UnityEngine.Random.Range(minInclusive, maxInclusive);
        }
    }

    // Returns a random integer between min and max (both inclusive)
    public int GetRandomInt(int minInclusive, int maxInclusive)
    {
        // Next's upper bound is exclusive, hence the +1; maxInclusive must be below int.MaxValue
        // or the sum overflows.
        if (isSeed)
        {
            return seededRandom.Next(minInclusive, maxInclusive + 1);
        }
        else
        {
            // Unity's int Range also excludes max, so the +1 keeps both ends reachable.
            return UnityEngine.Random.Range(minInclusive, maxInclusive + 1);
        }
    }

    // Getter for the seed
    public int GetSeed()
    {
        // Unseeded instances report 0, which a seeded instance can also return.
        if (!isSeed)
        {
            return 0;
        }
        return currentSeed;
    }

    // Getter for the System.Random (useful for list shuffles, etc.)
    public System.Random GetSeededRandom()
    {
        // Null when not seeded, so callers must check isSeeded first.
        return seededRandom;
    }
}
