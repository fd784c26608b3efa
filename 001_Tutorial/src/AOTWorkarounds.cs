/*
 * Supplies equality comparers for int, float and the ScenarioManager.ScenarioId enum. Each
 * compares with == and hashes by casting the value to int. AOTWorkarounds has an empty constructor
 * and an empty static Init.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class AOTWorkarounds {

    public AOTWorkarounds () {

    }

    public static void Init ()
    {
    }
}

public class IntEqualityComparer : IEqualityComparer<int> {

    public bool Equals(int l, int r)
    {
        return (l == r);
    }

    public int GetHashCode(int l)
    {
        return l;
    }
}

public class FloatEqualityComparer : IEqualityComparer<float> {

    public bool Equals(float l, float r)
    {
        return (l == r);
    }

    public int GetHashCode(float l)
    {
        // The cast truncates toward zero, so 1.2f and 1.7f both hash to 1. Equal floats still
        // always get equal hashes.
        return (int)l;
    }
}

public class ScenarioIdEqualityComparer : IEqualityComparer<ScenarioManager.ScenarioId> {

    public bool Equals(ScenarioManager.ScenarioId l, ScenarioManager.ScenarioId r)
    {
        return (l == r);
    }

    public int GetHashCode(ScenarioManager.ScenarioId l)
    {
        return (int)l;
    }
}
