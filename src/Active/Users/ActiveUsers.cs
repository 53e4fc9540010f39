/*
 * Tracks which users are using an object and offers a "Use" action gated by conditions.
 * AddUserInternal and RemoveUserInternal change the user list, raise UsersChanged and mark the
 * object dirty, and clients rebuild the list in OnDeserialize. ActiveUsersConditions checks in
 * turn that the component is active, each UseRule, and a free slot under the limit, so that Nofity
 * can route a failure to its handler. When persistent, users are saved and re-entered through
 * User.Use on load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.Serialization;

public class ActiveUsers : UseContext, IPersistentBehaviourLateLoad<DataActiveUsers>, IPersistentSaveCondition {
    
    /// <summary>
    /// The one action makes the current context's User use this object.
    /// </summary>
    private static readonly UseActionList<ActiveUsers> m_actions = new UseActionList<ActiveUsers>
    {
        { UseActionName, ActiveUsersConditions.Instance, instance => CurrentUserContext.Current.GetComponent<User>().Use(instance) }
    };

    private const string UseActionName = "Use";

    [SerializeField, FormerlySerializedAs("m_maxUserCount"), Tooltip("Maximum number of concurrent users, -1 for unlimited")] int m_userLimit = -1;
    [SerializeField, Tooltip("Users are saved and loaded")] bool m_persistentUsers = false;
    [SerializeField] HudNotification m_fullNotification;
    [SerializeField] UseRule[] m_rules = EmptyArray<UseRule>.Value;

    List<NetworkReference<User>> m_users = new List<NetworkReference<User>>();

    public event Action UsersChanged;

    public int UserLimit {
        get => m_userLimit;
        set => m_userLimit = value;
    }

    public bool PersistentUsers {
        get => m_persistentUsers;
        set => m_persistentUsers = value;
    }

    public HudNotification FullNotification {
        get => m_fullNotification;
        set => m_fullNotification = value;
    }

    public ArrayReader<UseRule> Rules {
        get => m_rules;
        set => m_rules = value.ToArray();
    }

    /// <summary>
    /// Casting to uint turns -1 into uint.MaxValue, so an unlimited object always has room; with a
    /// limit of 2 and 2 users it gives false.
    /// </summary>
    public bool HasFreeSlot => m_users.Count < (uint) m_userLimit;
    public int UserCount => m_users.Count;

    [Display] public ListReader<NetworkReference<User>> Users => m_users;

    public override UseActionList Actions => m_actions.With(this);

    void OnDisable() {
        // Walks from the end and removes each user before calling OnDeactivate, so the callback
        // sees the user already gone.
        for (int i = m_users.Count - 1; i >= 0; i--) {
            var reference = m_users[i];
            m_users.RemoveAt(i);
            if (reference.TryGetValue(out User user) && user != null)
                user.OnDeactivate(this);
        }
        UsersChanged?.Invoke();
    }

    public override void OnStartClient() {
        base.OnStartClient();
        foreach (var reference in m_users) {
            if (reference.TryGetValue(out User user))
                user.OnClientSpawn(this);
        }
    }

    public override bool OnSerialize(NetworkWriter writer, bool initialState) {
        // Packed count, then each reference; the whole list is written regardless of initialState,
        // matching OnDeserialize.
        writer.WritePackedUInt32((uint) m_users.Count);
        foreach (var user in m_users)
            user.Serialize(writer);
        return true;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState) {
        m_users.Clear();
        // Counts down from the packed count to read exactly that many references.
        for (int i = (int) reader.ReadPackedUInt32(); i != 0; i--) {
            var reference = default(NetworkReference<User>);
            reference.Deserialize(reader);
            m_users.Add(reference);
        }
        UsersChanged?.Invoke();
    }

    internal void AddUserInternal(NetworkReference<User> user) {
        if (!m_users.Contains(user)) {
            m_users.Add(user);
            UsersChanged?.Invoke();
        } else {
            Debug.LogWarning($"OnStartUse user already exists: {user}, use object: {gameObject.name}", gameObject);
        }
        // The object is marked dirty even when the user was a duplicate.
        SetDirtyBit(uint.MaxValue);
    }

    internal void RemoveUserInternal(NetworkReference<User> user) {
        // An unknown user is only logged, and UsersChanged is still raised.
        if (!m_users.Remove(user)) {
            Debug.LogWarning($"OnStopUse user not found {user}, use object: {gameObject.name}", gameObject);
        }
        UsersChanged?.Invoke();
        SetDirtyBit(uint.MaxValue);
    }

    public void Use(GameObject user) {
        Actions.Use(0, user);
    }

    public bool Contains(GameObject user) {
        return GetIndex(user) >= 0;
    }

    public int GetIndex(GameObject user) {
        for (int i = 0; i < m_users.Count; i++) {
            if (m_users[i].EqualsGameObject(user))
                return i;
        }

        return -1;
    }

    public bool IsActiveUser(GameObject user, ValidationFlags flags = ValidationFlags.Default) {
        // Current users always pass; the OnDemand flags test rules instead, and OnDemandMultiUser
        // also ignores the user limit.
        if (Contains(user)) return true;
        if (flags == ValidationFlags.OnDemand) return TestRules(user);
        if (flags == ValidationFlags.OnDemandMultiUser) return TestRules(user, true);
        return false;
    }

    public bool TestRules(GameObject user) {
        return TestRules(user, false);
    }
    
    public bool TestRules(GameObject user, bool skipUserLimit) {
        // A current user passes the limit check even when the object is full, so it is not turned
        // away by its own place.
        if (skipUserLimit == false && !HasFreeSlot && Contains(user) == false) return false;
        foreach (UseRule rule in m_rules) {
            if (rule.Test(user) == false) return false;
        }
        return true;
    }

    public void AddRule(UseRule rule) {
        m_rules = m_rules.Append(rule);
    }

    public void RemoveRule(UseRule rule) {
        if (m_rules.TryGetIndexOf(rule, out int index)) {
            m_rules = m_rules.Except(index);
        }
    }

    bool IPersistentSaveCondition.ShouldSave() {
        return m_persistentUsers;
    }

    void IPersistentBehaviourBase<DataActiveUsers>.Save(DataActiveUsers data) {
        if (m_persistentUsers) {
            data.Users = m_users.Select(s => s.Value.SaveReference()).ToArray();
        }
    }

    void IPersistentBehaviourLateLoad<DataActiveUsers>.LateLoad(DataActiveUsers data) {
        // Each loaded user goes through User.Use rather than being added to m_users directly.
        if (m_persistentUsers && data != null && data.Users != null) {
            foreach (var userReference in data.Users) {
                var user = userReference.LoadReference<User>();
                if (user != null) user.Use(this);
            }
        }
    }

    [Validate("Some rules are not in the Rules array, press LoadRules to fix it")]
    bool ValidateHasRules() {
        // Fails when a UseRule component on this object is missing from m_rules.
        return GetComponents<UseRule>().All(s => m_rules.Contains(s));
    }

    [Button(ButtonFlags.AnyMode | ButtonFlags.EditMode)]
    void LoadRules() {
        this.RecordUndo(nameof(LoadRules));
        // Merges the rules, drops duplicates and nulls, and records an undo step.
        m_rules = m_rules.Union(GetComponents<UseRule>()).Distinct().Where(s => s != null).ToArray();
    }
}

public class ActiveUsersConditions : IUseConditionList<ActiveUsers> {

    public static readonly ActiveUsersConditions Instance = new ActiveUsersConditions();

    public static readonly UseCondition<ActiveUsers> HasFreeSlot = new UseCondition<ActiveUsers>("HasFreeSlot", UseConditionMode.Access,
        x => x.HasFreeSlot,
        x => PlayError(x.FullNotification));

    private ActiveUsersConditions() { }

    public bool Test(ActiveUsers instance, UseConditionMode mask, out UseConditionInfo failedCondition) {
        // Condition indices are 0 for the component check, 1 to Rules.Count for the rules and
        // Rules.Count + 1 for the free slot; with 2 rules, a full object fails at index 3.
        if ( UseConditions.IsComponentActive.Test(0, instance, mask, out failedCondition) == false) return false;
        if (TestRules(1, instance, mask, out failedCondition) == false)  return false;
        return HasFreeSlot.Test(instance.Rules.Count + 1, instance, mask, out failedCondition);
    }

    public void Nofity(ActiveUsers instance, int conditionIndex) {
        // Uses the same index layout as Test.
        if (conditionIndex == 0) UseConditions.IsComponentActive.NotifyHandler(instance);
        else if (conditionIndex < instance.Rules.Count + 1) instance.Rules[conditionIndex - 1].Notify();
        else if (conditionIndex == instance.Rules.Count + 1) HasFreeSlot.NotifyHandler(instance);
    }

    bool TestRules(int index, ActiveUsers instance, UseConditionMode mask, out UseConditionInfo failedCondition) {
        foreach (UseRule rule in instance.Rules) {
            if (TestRule(rule, index, mask, out failedCondition) == false) return false;
            index++;
        }

        failedCondition = default;
        return true;
    }

    public static bool TestRule(UseRule rule, int conditionIndex, UseConditionMode mask, out UseConditionInfo failedCondition) {
        // A rule counts only when its mode shares a bit with mask, and it tests
        // CurrentUserContext.Current.
        if ((rule.Mode & mask) != 0 && rule.Test(CurrentUserContext.Current) == false) {
            failedCondition = new UseConditionInfo(rule.name, rule.Mode, conditionIndex);
            return false;
        }
        failedCondition = default;
        return true;
    }

    static void PlayError(HudNotification error) {
        if (error != null) HudNotifications.Add(error);
    }
}
