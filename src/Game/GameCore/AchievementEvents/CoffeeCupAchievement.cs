/*
 * Tracks a player's coffee drinking and grants two achievements on the server: FirstCoffee on the
 * first speed buff, and CoffeeTime once the player has stayed caffeinated for
 * m_achievementDrinkAmount full buff durations with gaps no longer than m_achievementTimeWindow.
 * Each SpeedBuffEvent either restarts or shortens a countdown. When the current buff will outlast
 * what is left of that countdown, completion is scheduled with OnUpdate. The persistence hooks
 * save the leftover countdown mid-streak, and PostLoad reschedules completion from the restored
 * speed buff's end time.
 */
using UnityEngine;
using UnityEngine.Networking;

public class CoffeeCupAchievement
    : EventHandlerBehaviour<SpeedBuffEvent>
        , IPersistentBehaviour<DataCoffeeCupAchievement>
        , IPersistentSaveCondition, IPersistentBehaviourPostLoad
{
    [NotNull,
     SerializeField,
     Tooltip("The speedBuffEffect component to get the remaining time when loaded")]
    SpeedBuffEffect m_speedBuffEffect;

    [NotNull,
     SerializeField,
     Tooltip("The network identity of the player")]
    NetworkIdentity m_identity;

    [SerializeField,
     Tooltip(
         "The amount of times a coffee cup must be drunk and kept for the full duration to fullfill the achievement")]
    int m_achievementDrinkAmount = 3;

    [SerializeField]
    [Tooltip("The time window to drink after the coffee effect expires (in seconds)")]
    float m_achievementTimeWindow = 5f;

    /// <summary>
    /// Countdown state: m_achievementCompletitionRemainingTime is the caffeinated time still
    /// needed, and m_wasInvoked stops a second completion from being scheduled.
    /// </summary>
    float m_lastDrinkTime;
    float m_buffLenght;
    float m_achievementCompletitionRemainingTime;
    bool m_wasInvoked;
    bool m_isCoffeeTimeDone;
    bool m_isFirstCoffeeDone;
    float m_currentEndTime;

    protected override void OnEnable()
    {
        base.OnEnable();
        // Cached completion flags let OnEvent skip achievements already granted.
        m_isCoffeeTimeDone = Achievements.CoffeeTime.IsCompleted;
        m_isFirstCoffeeDone = Achievements.FirstCoffee.IsCompleted;
        m_wasInvoked = false;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
    }


    protected override void OnEvent(SpeedBuffEvent args)
    {
        // Achievements are only granted where the network server is active.
        if (NetworkServer.active)
        {
            if (!m_isFirstCoffeeDone)
            {
                Achievements.FirstCoffee.SetCompleted(m_identity);
                m_isFirstCoffeeDone = true;
            }

            if (!m_isCoffeeTimeDone && !m_wasInvoked)
            {
                // The streak restarts when the gap since the last drink exceeds the buff length
                // plus the window, for example 10 s plus 5 s, giving a 3 × 10 = 30 s countdown.
                if (Time.time - m_lastDrinkTime > args.EffectTime + m_achievementTimeWindow)
                {
                    m_achievementCompletitionRemainingTime = m_achievementDrinkAmount * args.EffectTime;
                    m_buffLenght = args.EffectTime;
                }
                else
                {
                    // Only time actually spent under the previous buff counts, capped at one buff
                    // length. With 10 s buffs drunk every 9 s, the countdown goes 30 → 21 → 12 →
                    // 3.
                    m_achievementCompletitionRemainingTime -= Mathf.Min(Time.time - m_lastDrinkTime, args.EffectTime);

                    // Once less than one buff remains, the buff just drunk covers the rest, so
                    // completion fires after the remaining seconds.
                    if (m_achievementCompletitionRemainingTime < args.EffectTime)
                    {
                        m_wasInvoked = true;

                        this.OnUpdate(m_achievementCompletitionRemainingTime,
                            s => { s.CompleteCoffeeTimeAchievement(); }, false);
                    }
                }

                m_lastDrinkTime = Time.time;
            }
        }
    }

    void CompleteCoffeeTimeAchievement()
    {
        // The scheduled callback can arrive after the component is disabled, in which case nothing
        // is granted.
        if (isActiveAndEnabled)
        {
            Achievements.CoffeeTime.SetCompleted(m_identity);

            m_isCoffeeTimeDone = true;
        }
    }

    /// <summary>
    /// State is saved only while the last drink is still inside its buff-plus-window span.
    /// </summary>
    bool IPersistentSaveCondition.ShouldSave() =>
        Time.time - m_lastDrinkTime < m_buffLenght + m_achievementTimeWindow;

    void IPersistentBehaviourBase<DataCoffeeCupAchievement>.Save(DataCoffeeCupAchievement data)
    {
        // Subtracts the caffeinated time already elapsed since the last drink, so the saved value
        // is what remains at save time.
        data.CaffeinatedTimeRemaining = m_achievementCompletitionRemainingTime - Mathf.Min(Time.time - m_lastDrinkTime, m_buffLenght);
    }

    void IPersistentBehaviour<DataCoffeeCupAchievement>.Load(DataCoffeeCupAchievement data)
    {
        m_achievementCompletitionRemainingTime = data.CaffeinatedTimeRemaining;
    }

    void IPersistentBehaviourPostLoad.PostLoad()
    {
        m_currentEndTime = m_speedBuffEffect.CurrentEndTime;

        // Schedules completion only if a restored buff is still running and ends no earlier than
        // the saved remaining time.
        if (m_currentEndTime > 0f && m_currentEndTime >= Time.time + m_achievementCompletitionRemainingTime)
        {
            m_wasInvoked = true;

            this.OnUpdate(m_achievementCompletitionRemainingTime,
                s => { s.CompleteCoffeeTimeAchievement(); }, false);
        }
    }
}
