/*
 * Reward texts for one delivery method: a required icon plus two localized subtitles, one for
 * everyone or a named player and one for the local player. Their keys embed a {0} placeholder, and
 * Localize processes both.
 */
using Rock.Localization;
using System;
using UnityEngine;

[Serializable]
public class RewardTextDefinition : Definition
{
    public RewardDeliveryMethod DeliveryMethod;
    [NotNull] public Sprite Icon;
    [LocalizedStringFormat("quests.rewards.method.{0}.subtitle", "Reward delivery subtitle when given to everyone or a specific player")]
    public LocalizedString Subtitle;
    [LocalizedStringFormat("quests.rewards.method.{0}.selfSubtitle", "Reward delivery subtitle when given directly to you")]
    public LocalizedString SelfSubtitle;

    protected override void Localize(LocalizationProcessor handler)
    {
        handler.Process(ref Subtitle);
        handler.Process(ref SelfSubtitle);
    }
}
