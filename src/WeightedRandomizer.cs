/*
 * From only wraps a weight dictionary, kept by reference, and TakeOne draws one integer below the
 * weight total and walks the entries, subtracting each weight until the draw falls inside one.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class WeightedRandomizer
{
    public static WeightedRandomizer<T> From<T>(Dictionary<T, int> weights)
    {
        return new WeightedRandomizer<T>(weights);
    }
}

/// <summary>
/// Picks a key with probability weight / sum of weights.
/// </summary>
public class WeightedRandomizer<T>
{
    private readonly Dictionary<T, int> weights;

    public WeightedRandomizer(Dictionary<T, int> weights)
    {
        this.weights = weights;
    }

    public T TakeOne()
    {
        int roll = Random.Range(0, weights.Values.Sum());
        foreach (var pair in weights)
        {
            // Weights a=2, b=3: a draw of 4 passes a (4-2=2) and lands in b.
            if (roll < pair.Value)
            {
                return pair.Key;
            }
            roll -= pair.Value;
        }
        return weights.Keys.Last();
    }
}
