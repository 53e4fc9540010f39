/*
 * Runs a networked phonograph that plays songs from an array of slots; a slot becomes playable
 * once its song appears in PhonographMemory, and player actions toggle playback, step or jump
 * between slots, or switch random mode. The server owns the state: property setters mark it dirty,
 * OnSerialize packs it into a bit field, and clients rebuild audio and animations from it in
 * UpdatePlayback. Starting a song first runs a timed animation while IsSwitching is set, and
 * StartPlayingAudioClip then plays the clip unless the phonograph was turned off in between. The
 * same state is saved to and restored from DataPhonograph.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

public class Phonograph : NetworkActionBehaviour, IPersistentBehaviour<DataPhonograph>
{
    /// <summary>
    /// IsKnown is not serialized with the inspector data; it is recomputed at runtime from
    /// PhonographMemory.
    /// </summary>
    [Serializable]
    public struct Slot
    {
        [NotNull]
        public PhonographSong Song;
        [NotNull, Tooltip("Visual object enabled when Song is known")]
        public GameObject Visual;

        [NonSerialized]
        public bool IsKnown;
    }

    //// Inspector data
    [SerializeField, NotNull]
    private AudioSource m_audioSource;
    [SerializeField, NotNull, Tooltip("Animation for phonograph being turned on/off")]
    private ToggleAnimation m_isOnVisual;
    [SerializeField, NotNull, Tooltip("Animation for random mode being turned on/off")]
    private ToggleAnimation m_playRandomVisual;
    [SerializeField, NotNull, Tooltip("The switch song animation")]
    private SimpleAnimation m_switchAnimation;
    [SerializeField, NotNull, Tooltip("The play song animation")]
    private SimpleAnimation m_playAnimation;
    [SerializeField, NotNull, Tooltip("The notification for when there are no song available in the phonograph")]
    private HudNotification m_notification;
    [SerializeField]
    private Phonograph.Slot[] m_slots   = new Slot[9];
    [SerializeField, Tooltip("The length of the switch animation")]
    private float m_switchLength        = 2.00f;
    [SerializeField, Tooltip("The length of the start playing animation")]
    private float m_startPlayLength     = 1.00f;

    private bool m_isOn;
    private bool m_isSwitching;
    private bool m_playRandom;
    private int m_currentSlot;
    private int m_knownSongCount;
    
    [Display]
    public bool IsOn
    {
        get => m_isOn;
        private set
        {
            if (m_isOn != value)
            {
                m_isOn = value;
                // The component is enabled only while on, so Update, and with it the auto-advance
                // check, runs only then.
                enabled = value;
                // Marks the behaviour dirty so the server sends the full OnSerialize state to
                // clients.
                SetDirtyBit(uint.MaxValue);
            }
        }
    }

    [Display]
    public bool PlayRandom
    {
        get => m_playRandom;
        private set
        {
            if (m_playRandom != value)
            {
                m_playRandom = value;
                m_playRandomVisual.TransitionTo(m_playRandom);
                SetDirtyBit(uint.MaxValue);
            }
        }
    }

    [Display]
    public int CurrentSlot
    {
        get => m_currentSlot;
        private set
        {
            if (m_currentSlot != value)
            {
                m_currentSlot = value;
                SetDirtyBit(uint.MaxValue);
            }
        }
    }

    [Display]
    public bool IsSwitching
    {
        get => m_isSwitching;
        private set
        {
            if (m_isSwitching != value)
            {
                m_isSwitching = value;
                SetDirtyBit(uint.MaxValue);
            }
        }
    }

    [Display]
    public bool IsPlaying => m_audioSource.isPlaying;

    public override UseActionList Actions => m_actions.With(this);

    /// <summary>
    /// Every action requires being within 9 units and at least one known song; failing the access
    /// check plays the notification.
    /// </summary>
    static UseConditionList<Phonograph> m_conditions = new UseConditionList<Phonograph>()
    {
        UseConditions.IsNear<Phonograph>(9f, x => x.transform),
        { "HasAccess", UseConditionMode.Access, x => x.m_knownSongCount > 0, x => x.m_notification.Play() },
    };

    /// <summary>
    /// Action labels are one-based while PlaySlot takes zero-based indexes.
    /// </summary>
    static UseActionList<Phonograph> m_actions = new UseActionList<Phonograph>()
    {
        { "TogglePlay", m_conditions, s => s.TogglePlay() },
        { "NextSong", m_conditions, s => s.PlayNext(true) },
        { "PreviousSong", m_conditions, s => s.PlayNext(false) },
        { "ChangePlayMode", m_conditions, s => s.SwitchPlayMode() },

        { "PlaySlot 1", m_conditions, s => s.PlaySlot(0) },
        { "PlaySlot 2", m_conditions, s => s.PlaySlot(1) },
        { "PlaySlot 3", m_conditions, s => s.PlaySlot(2) },
        { "PlaySlot 4", m_conditions, s => s.PlaySlot(3) },
        { "PlaySlot 5", m_conditions, s => s.PlaySlot(4) },
        { "PlaySlot 6", m_conditions, s => s.PlaySlot(5) },
        { "PlaySlot 7", m_conditions, s => s.PlaySlot(6) },
        { "PlaySlot 8", m_conditions, s => s.PlaySlot(7) },
        { "PlaySlot 9", m_conditions, s => s.PlaySlot(8) },
    };

    /// <summary>
    /// Slots are marked from songs already known before listening for new ones.
    /// </summary>
    private void Awake()
    {
        RebuildKnownSongs();
        PhonographMemory.SongAdded += OnSongAdded;
    }

    private void OnDestroy()
    {
        PhonographMemory.SongAdded -= OnSongAdded;
    }

    private void Update()
    {
        // Only the server turns the phonograph off when no songs are known or advances after a
        // song ends (not while AudioListener.pause is set); clients follow its serialized state.
        if (NetworkServer.active)
        {
            if (m_knownSongCount == 0)
            {
                // No music known, stop playing
                IsOn = false;
            }
            else if (!m_isSwitching && m_isOn && !m_audioSource.isPlaying && !AudioListener.pause)
            {
                // Song ended, play next
                PlayNext(true);
            }
        }
    }

    /// <summary>
    /// Fields total 5+1+1+1+16 = 24 bits, read back by OnDeserialize in the same order and widths.
    /// initialState is ignored, so every sync carries the full state, with the position as a 16-bit
    /// fraction of the clip.
    /// </summary>
    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        var data = new SmallBitFieldBuffer();
        data.Write(CurrentSlot, 5);
        data.Write(IsSwitching);
        data.Write(PlayRandom);
        data.Write(IsOn);
        data.WriteUNorm(m_audioSource.GetNormalizedTime(), 16);
        writer.WriteBitField(data, 3);
        return true;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        // Previous values are captured before the setters run so UpdatePlayback can tell which
        // transition happened.
        var previousIsOn = IsOn;
        var previousIsSwitching = IsSwitching;
        var data = reader.ReadBitField(3);
        CurrentSlot = data.Read(5);
        IsSwitching = data.Read();
        PlayRandom = data.Read();
        IsOn = data.Read();
        var normalizedTime = data.ReadUNorm(16);
        UpdatePlayback(normalizedTime, previousIsOn, previousIsSwitching);
    }

    /// <summary>
    /// With no PhonographMemory instance every slot counts as unknown and its visual is hidden.
    /// </summary>
    void RebuildKnownSongs()
    {
        m_knownSongCount = 0;
        var knownSongs = PhonographMemory.Instance != null ? PhonographMemory.Instance.KnownSongs : HashSetReader<PhonographSong>.Empty;
        for (int i = 0; i < m_slots.Length; i++)
        {
            ref var slot = ref m_slots[i];
            slot.IsKnown = knownSongs.Contains(slot.Song);
            slot.Visual.SetActive(slot.IsKnown);
            m_knownSongCount += slot.IsKnown ? 1 : 0;
        }
    }

    /// <summary>
    /// Only the first matching slot not yet known is marked, so a repeated event for the same song
    /// leaves the count unchanged; UpdateVisuals then hides it again if it is the slot playing.
    /// </summary>
    private void OnSongAdded(PhonographMemory memory, PhonographSong song)
    {
        for (int i = 0; i < m_slots.Length; i++)
        {
            ref var slot = ref m_slots[i];
            if (slot.Song == song && !slot.IsKnown)
            {
                slot.IsKnown = true;
                slot.Visual.SetActive(true);
                m_knownSongCount++;
                break;
            }
        }

        UpdateVisuals();
    }

    void SwitchPlayMode()
    {
        PlayRandom = !PlayRandom;
        m_playRandomVisual.TransitionTo(PlayRandom);
    }

    /// <summary>
    /// Walks the slots from the current one, skipping unknown ones and stopping at the count-th
    /// known one. Random mode picks count in 1..known-1. E.g. known slots 0, 2, 5, current 0,
    /// forward, count 2: slot 2 lowers count to 1, slot 5 to 0, so CurrentSlot becomes 5. Since i
    /// starts at 1, the current slot is never chosen; if it holds the only known song, CurrentSlot
    /// stays put.
    /// </summary>
    void SetNextSlot(bool forward)
    {
        if (m_knownSongCount > 0)
        {
            int delta = forward ? 1 : -1;
            int count = PlayRandom && m_knownSongCount > 1 ? UnityEngine.Random.Range(1, m_knownSongCount) : 1;
            for (int i = 1; i < m_slots.Length; i++)
            {
                // Adding Length keeps the index non-negative going backwards, e.g. with 9 slots,
                // current 0, delta -1: (0 - 1 + 9) % 9 = 8.
                int slot = (CurrentSlot + i * delta + m_slots.Length) % m_slots.Length;
                if (m_slots[slot].IsKnown)
                    if (--count <= 0)
                    {
                        CurrentSlot = slot;
                        break;
                    }
            }
        }
    }

    /// <summary>
    /// If SetNextSlot leaves CurrentSlot unchanged, the same song starts again.
    /// </summary>
    void PlayNext(bool forward)
    {
        if (m_knownSongCount > 0)
        {
            SetNextSlot(forward);
            PlaySlot(CurrentSlot);
        }
    }

    /// <summary>
    /// Unknown slots are ignored. Passing IsOn means changing songs while on runs the longer switch
    /// animation, while starting from off uses the start animation.
    /// </summary>
    void PlaySlot(int slot)
    {
        if (m_slots[slot].IsKnown)
        {
            CurrentSlot = slot;
            Play(IsOn);
        }
    }

    void Play(bool longSwitch = false)
    {
        IsOn = true;
        m_audioSource.clip = m_slots[CurrentSlot].Song.AudioClip;

        // During a switch already in progress, only the clip is replaced, and the pending
        // StartPlayingAudioClip plays the new one.
        if (!IsSwitching)
        {
            IsSwitching = true;

            float length;
            if (longSwitch)
            {
                m_audioSource.Stop();
                length = m_switchLength;
                m_switchAnimation.enabled = true;
                // Slot visuals are refreshed halfway through the switch animation.
                this.OnUpdate(m_switchLength / 2f, (s) => s.UpdateVisuals());
            }
            else
            {
                length = m_startPlayLength;
                m_isOnVisual.TransitionTo(IsOn);
                UpdateVisuals();
            }
            this.OnUpdate(length, (s) => s.StartPlayingAudioClip());
        } 
    }

    /// <summary>
    /// Clearing IsOn is enough to stop a pending start, because StartPlayingAudioClip checks
    /// m_isOn.
    /// </summary>
    void Pause()
    {
        IsOn = false;
        if (IsSwitching)
        {
            m_switchAnimation.enabled = false;
            IsSwitching = false;
        }
        m_isOnVisual.TransitionTo(IsOn);
        m_audioSource.Pause();
        m_playAnimation.enabled = false;
        this.OnUpdate(m_startPlayLength, (s) => s.UpdateVisuals());
    }

    /// <summary>
    /// If the current slot's song is not known, starting moves forward to the next known slot.
    /// </summary>
    void TogglePlay()
    {
        if (IsOn)
            Pause();
        else if (m_slots[CurrentSlot].IsKnown)
            Play();
        else
            PlayNext(true);
    }

    /// <summary>
    /// Applies synced or loaded state to the audio source and animations, comparing against wasOn
    /// and wasSwitching to choose which transition to show.
    /// </summary>
    void UpdatePlayback(float normalizedTime, bool wasOn, bool wasSwitching)
    {    
        var clip = m_slots[CurrentSlot].Song.AudioClip;
        var newSampleTime = clip.GetTimeSamples(normalizedTime);

        if (m_audioSource.clip != clip)
            m_audioSource.clip = clip;
        // Position is corrected only when it differs by more than 0.3 seconds of samples, e.g.
        // 13,230 samples at 44,100 Hz; smaller differences leave playback untouched.
        if (Math.Abs(newSampleTime - m_audioSource.timeSamples) > clip.frequency * 0.3f)
            m_audioSource.timeSamples = newSampleTime;

        // Off or switching: audio stops; going from on to switching starts the switch animation,
        // from on to off runs the off transition, and any other case just sets the on/off visual.
        if (!IsOn || IsSwitching)
        {
            m_audioSource.Stop();
            m_playAnimation.enabled = false;
            if (wasOn && IsSwitching)
            {
                m_switchAnimation.enabled = true;
                this.OnUpdate(m_switchLength / 2f, (s) => s.UpdateVisuals());
            }
            else if (wasOn && !IsOn)
            {
                m_switchAnimation.enabled = false;
                m_isOnVisual.TransitionTo(IsOn);
                this.OnUpdate(m_startPlayLength, (s) => s.UpdateVisuals());
            }
            else
            {
                m_isOnVisual.TransitionTo(IsOn);
                UpdateVisuals();
            }
        }

        // Audio starts when just turned on or when a switch just ended; the on transition runs
        // only when coming from off and not switching.
        if (IsOn && !IsSwitching && (!wasOn || wasSwitching))
        {
            if (!wasOn && !wasSwitching)
                m_isOnVisual.TransitionTo(IsOn);
            StartPlayingAudioClip();
        }
    }

    /// <summary>
    /// A known slot's visual shows unless it is the current slot while on, e.g. on with CurrentSlot
    /// 2 hides slot 2 only.
    /// </summary>
    void UpdateVisuals()
    {
        for (int i = 0; i < m_slots.Length; i++)
        {
            ref var slot = ref m_slots[i];
            slot.Visual.SetActive(slot.IsKnown && (!IsOn || i != CurrentSlot));
        }
    }

    /// <summary>
    /// A delayed call arriving after the phonograph was turned off does nothing.
    /// </summary>
    void StartPlayingAudioClip()
    {
        if (m_isOn)
        {
            m_audioSource.Play();
            m_switchAnimation.enabled = false;
            m_playAnimation.enabled = true;
            IsSwitching = false;
            m_playAnimation.Restart();
            UpdateVisuals();
        }
    }

    /// <summary>
    /// IsSwitching is not saved.
    /// </summary>
    void IPersistentBehaviourBase<DataPhonograph>.Save(DataPhonograph data)
    {
        data.CurrentSlot = CurrentSlot;
        data.IsOn = IsOn;
        data.PlayRandom = PlayRandom;
        data.NormalizedTime = m_audioSource.GetNormalizedTime();
    }

    /// <summary>
    /// Passing false for the previous state makes a loaded on state, when not switching, play at
    /// once as a fresh start.
    /// </summary>
    void IPersistentBehaviour<DataPhonograph>.Load(DataPhonograph data)
    {
        CurrentSlot = data.CurrentSlot;
        PlayRandom = data.PlayRandom;
        IsOn = data.IsOn;
        UpdatePlayback(data.NormalizedTime, false, false);
    }
}
