using System;
using UnityEngine;
using Random = UnityEngine.Random;

// Random values beyond UnityEngine.Random (normal distribution, seeded sections).
public static class RandomUtil
{
    // A value of the standard normal distribution (mean 0, deviation 1).
    public static float GaussianValue
    {
        get
        {
            float u1 = 1f - Random.value, u2 = Random.value;
            return (float)(Math.Sqrt(-2.0 * Math.Log(u1)) * Math.Cos(2.0 * Math.PI * u2));
        }
    }

    public static float Gaussian(float deviation, float mean) => mean + GaussianValue * deviation;

    // Seeds the engine's generator until the token is disposed, then restores its former state.
    public static StateToken PushState(int seed)
    {
        var token = new StateToken(Random.state);
        Random.InitState(seed);
        return token;
    }

    public readonly struct StateToken : IDisposable
    {
        private readonly Random.State m_state;

        public StateToken(Random.State state) { m_state = state; }

        public void Dispose() => Random.state = m_state;
    }
}

public static class RandomExtensions
{
    // A random point on the circle of radius 1.
    public static Vector2 OnUnitCircle()
    {
        float angle = Random.value * Mathf.PI * 2f;
        return new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
    }
}
