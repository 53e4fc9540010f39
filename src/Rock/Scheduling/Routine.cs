using System;
using System.Collections;
using UnityEngine;

/// <summary>Cached yield instructions for coroutines.</summary>
public static class Yield
{
    public static readonly WaitForEndOfFrame WaitForEndOfFrame = new WaitForEndOfFrame();
    public static readonly WaitForFixedUpdate WaitForFixedUpdate = new WaitForFixedUpdate();
    public static readonly WaitForSeconds WaitForQuarterSecond = new WaitForSeconds(0.25f);
    public static readonly WaitForSeconds WaitForHalfSecond = new WaitForSeconds(0.5f);
    public static readonly WaitForSeconds WaitForSecond = new WaitForSeconds(1f);
    public static readonly WaitForSeconds WaitForSecondAndHalf = new WaitForSeconds(1.5f);
    public static readonly WaitForSeconds WaitForTwoSeconds = new WaitForSeconds(2f);
    public static readonly WaitForSeconds WaitForFiveSeconds = new WaitForSeconds(5f);
}

/// <summary>Coroutine of a behaviour which waits for its delay and then runs its action once.</summary>
public class Routine
{
    private readonly MonoBehaviour m_owner;
    private Action m_action;
    private YieldInstruction m_delay;
    private Coroutine m_coroutine;
    private int m_run;

    /// <summary>The routine waits for its delay.</summary>
    public bool IsRunning { get; private set; }

    /// <summary>The routine was restarted and not stopped since.</summary>
    public bool HasStarted { get; private set; }

    public Routine(MonoBehaviour owner, Action action, YieldInstruction delay)
    {
        m_owner = owner;
        m_action = action;
        m_delay = delay;
    }

    /// <summary>Replaces the action and/or the delay used by the next start.</summary>
    public void Reset(Action action = null, YieldInstruction delay = null)
    {
        if (action != null)
            m_action = action;
        if (delay != null)
            m_delay = delay;
    }

    /// <summary>Stops the routine and starts it again, with a new action and/or delay when given.</summary>
    public void Restart(Action action = null, YieldInstruction delay = null)
    {
        Stop();
        Reset(action, delay);
        HasStarted = true;
        IsRunning = true;
        m_coroutine = m_owner.StartCoroutine(Run(++m_run));
    }

    public void Stop()
    {
        m_run++;
        if (m_coroutine != null)
            m_owner.StopCoroutine(m_coroutine);
        m_coroutine = null;
        IsRunning = false;
        HasStarted = false;
    }

    private IEnumerator Run(int run)
    {
        yield return m_delay;
        if (run != m_run)
            yield break;
        m_coroutine = null;
        IsRunning = false;
        m_action();
    }
}

/// <summary>Coroutine of a behaviour which calls its step until the step returns <see cref="YieldBreak"/>; any other result is yielded.</summary>
public class RoutineRun
{
    /// <summary>Returned by the step to end the routine.</summary>
    public static readonly object YieldBreak = new object();

    private readonly MonoBehaviour m_owner;
    private readonly Func<object> m_step;
    private Coroutine m_coroutine;
    private bool m_isRunning;
    private int m_run;

    public RoutineRun(MonoBehaviour owner, Func<object> step)
    {
        m_owner = owner;
        m_step = step;
    }

    /// <summary>The routine runs; setting it starts (when not running) or stops the routine.</summary>
    public bool IsRunning
    {
        get => m_isRunning;
        set
        {
            if (value && !m_isRunning)
                Restart();
            else if (!value)
                Stop();
        }
    }

    public void Restart()
    {
        Stop();
        m_isRunning = true;
        var coroutine = m_owner.StartCoroutine(Run(++m_run));
        if (m_isRunning)
            m_coroutine = coroutine;
    }

    public void Stop()
    {
        m_run++;
        if (m_coroutine != null)
            m_owner.StopCoroutine(m_coroutine);
        m_coroutine = null;
        m_isRunning = false;
    }

    private IEnumerator Run(int run)
    {
        while (run == m_run)
        {
            var result = m_step();
            if (result == YieldBreak || run != m_run)
                break;
            yield return result;
        }
        if (run == m_run)
        {
            m_isRunning = false;
            m_coroutine = null;
        }
    }
}
