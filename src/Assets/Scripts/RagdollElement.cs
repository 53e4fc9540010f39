/*
 * Keeps editable Rigidbody and CharacterJoint settings on a ragdoll bone so those components can
 * be created from the settings and destroyed at runtime or from edit-mode buttons. Load copies
 * settings back from existing components. EnableBody and EnableJoint are the runtime switches;
 * AddBody and AddJoint build the components from the fields, and RemoveBody and RemoveJoint
 * destroy them. The joint's rest pose is taken with the bone posed at BaseRotation. The nested
 * structs are serializable mirrors of Unity's soft joint limit types that convert both ways
 * implicitly, so the fields can be copied to and from the joint directly.
 */
using UnityEngine;

public class RagdollElement : MonoBehaviour {
    [Header("RigidBody")]
    public float Mass;
    public float Drag;
    public float AngularDrag;
    [Header("CharacterJoint")]
    public bool JointEnabled;
    public Vector3 Anchor;
    public RagdollElement ConnectedBody;
    public Vector3 ConnectedAnchor;
    public Vector3 SwingAxis;
    public JointLimitSpring TwistLimitSpring;
    public JointLimit LowTwistLimit;
    public JointLimit HighTwistLimit;
    public JointLimitSpring SwingLimitSpring;
    public JointLimit Swing1Limit;
    public JointLimit Swing2Limit;
    public bool EnableProjection;
    public float ProjectionDistance;
    public float ProjectionAngle;
    public bool EnableCollision;
    public bool EnablePreprocessing;
    /// <summary>
    /// These hold the components this script created or loaded, and the Remove methods destroy only
    /// what these fields hold.
    /// </summary>
    private Rigidbody m_body;
    private CharacterJoint m_joint;
    [Header("Transform")]
    public Quaternion BaseRotation = Quaternion.identity;
    public Vector3 Axis = Vector3.right;
    /// <summary>
    /// This maps to the joint's autoConfigureConnectedAnchor in both Load and AddJoint.
    /// </summary>
    public bool AutoConfigureConnectedActor = true;
    public float BreakForce = Mathf.Infinity;
    public float BreakTorque = Mathf.Infinity;
    public float MassScale = 1f;
    public float ConnectedMassScale = 1f;
    
    [Display]
    public Rigidbody Body => m_body;
    [Display]
    public CharacterJoint Joint => m_joint;

    /// <summary>
    /// Edit-mode buttons create the body and joint with the configured break limits applied, and
    /// remove them joint first.
    /// </summary>
    [Button(ButtonFlags.EditMode)]
    private void Add() {
        AddBody();
        AddJoint(true);
    }

    [Button(ButtonFlags.EditMode)]
    private void Remove() {
        RemoveJoint();
        RemoveBody();
    }

    /// <summary>
    /// Does nothing without a Rigidbody. JointEnabled then reflects whether a CharacterJoint is
    /// present, and the joint fields are copied only in that case.
    /// </summary>
    [Button(ButtonFlags.EditMode)]
    private void Load() {
        if (TryGetComponent(out m_body)) {
            Mass = m_body.mass;
            Drag = m_body.linearDamping;
            AngularDrag = m_body.angularDamping;
            JointEnabled = TryGetComponent(out m_joint);
            if (JointEnabled) {
                Anchor = m_joint.anchor;
                Axis = m_joint.axis;
                AutoConfigureConnectedActor = m_joint.autoConfigureConnectedAnchor;
                SwingAxis = m_joint.swingAxis;
                ConnectedAnchor = m_joint.connectedAnchor;
                m_joint.connectedBody.TryGetComponentSafe(out ConnectedBody);
                TwistLimitSpring = m_joint.twistLimitSpring;
                LowTwistLimit = m_joint.lowTwistLimit;
                HighTwistLimit = m_joint.highTwistLimit;
                SwingLimitSpring = m_joint.swingLimitSpring;
                Swing1Limit = m_joint.swing1Limit;
                Swing2Limit = m_joint.swing2Limit;
                EnableProjection = m_joint.enableProjection;
                ProjectionDistance = m_joint.projectionDistance;
                ProjectionAngle = m_joint.projectionAngle;
                BreakForce = m_joint.breakForce;
                BreakTorque = m_joint.breakTorque;
                EnableCollision = m_joint.enableCollision;
                EnablePreprocessing = m_joint.enablePreprocessing;
                MassScale = m_joint.massScale;
                ConnectedMassScale = m_joint.connectedMassScale;
            }
        }
    }
    
    /// <summary>
    /// The search starts at the parent, so this element's own component is never picked as its
    /// connected body.
    /// </summary>
    [Button(ButtonFlags.EditMode)]
    private void FindJointBody() {
        if (JointEnabled)
            ConnectedBody = transform.parent.GetComponentInParent<RagdollElement>();
    }
    
    [Button(ButtonFlags.EditMode)]
    private void LoadRotation() {
        // The change is recorded for undo before BaseRotation is written, and the object is marked
        // dirty afterward so the edit is saved.
        EditorUtils.RecordUndo(this, "Rotation");
        BaseRotation = transform.localRotation;
        EditorUtils.SetDirty(this);
    }

    public void EnableBody(bool enable) {
        if (enable)
            AddBody();
        else RemoveBody();
    }

    /// <summary>
    /// The bone is posed at BaseRotation while the joint is added because a joint takes its rest
    /// orientation from the pose at creation. The current pose is restored right after.
    /// </summary>
    public void EnableJoint(bool enable, bool breakable) {
        if (enable) {
            var originalRotation = transform.localRotation;
            transform.localRotation = BaseRotation;
            AddJoint(breakable);
            transform.localRotation = originalRotation;
        } else RemoveJoint();
    }

    /// <summary>
    /// Any body this script already holds is removed first. GetOrAddComponent then reuses a
    /// Rigidbody already on the object instead of adding a second one.
    /// </summary>
    public void AddBody() {
        RemoveBody();
        m_body = gameObject.GetOrAddComponent<Rigidbody>();
        m_body.mass = Mass;
        m_body.linearDamping = Drag;
        m_body.angularDamping = AngularDrag;
    }

    /// <summary>
    /// The joint this script holds is removed first, so repeated calls replace it. If JointEnabled
    /// is false, the call only removes the joint.
    /// </summary>
    public void AddJoint(bool breakable) {
        RemoveJoint();
        if (JointEnabled) {
            m_joint = gameObject.AddComponent<CharacterJoint>();
            m_joint.anchor = Anchor;
            m_joint.axis = Axis;
            m_joint.autoConfigureConnectedAnchor = AutoConfigureConnectedActor;
            m_joint.swingAxis = SwingAxis;
            m_joint.connectedAnchor = ConnectedAnchor;
            // The connected body is the nearest Rigidbody found from the parent upward. The
            // ConnectedBody field is not consulted here.
            m_joint.connectedBody = transform.parent.GetComponentInParent<Rigidbody>();
            m_joint.twistLimitSpring = TwistLimitSpring;
            m_joint.lowTwistLimit = LowTwistLimit;
            m_joint.highTwistLimit = HighTwistLimit;
            m_joint.swingLimitSpring = SwingLimitSpring;
            m_joint.swing1Limit = Swing1Limit;
            m_joint.swing2Limit = Swing2Limit;
            m_joint.enableProjection = EnableProjection;
            m_joint.projectionDistance = ProjectionDistance;
            m_joint.projectionAngle = ProjectionAngle;
            // When breakable is false, both thresholds are infinite, so the joint cannot break.
            m_joint.breakForce = breakable ? BreakForce : Mathf.Infinity;
            m_joint.breakTorque = breakable ? BreakTorque : Mathf.Infinity;
            m_joint.enableCollision = EnableCollision;
            m_joint.enablePreprocessing = EnablePreprocessing;
            m_joint.massScale = MassScale;
            m_joint.connectedMassScale = ConnectedMassScale;
        }
    }

    public void RemoveBody() {
        // The field is nulled after destruction, so a second call, or the remove-first step in
        // AddBody, does nothing.
        if (m_body != null) {
            m_body.DestroyAuto();
            m_body = null;
        }
    }
    
    public void RemoveJoint() {
        if (m_joint != null) {
            m_joint.DestroyAuto();
            m_joint = null;
        }
    }

    /// <summary>
    /// Serializable copy of SoftJointLimitSpring. The two implicit conversions let it be assigned
    /// to and from the joint's spring fields.
    /// </summary>
    [System.Serializable]
    public struct JointLimitSpring {
        public float Spring;
        public float Damper;
        public static implicit operator JointLimitSpring(SoftJointLimitSpring v) => new JointLimitSpring() {Damper = v.damper, Spring = v.spring};
        public static implicit operator SoftJointLimitSpring(JointLimitSpring v) => new SoftJointLimitSpring(){damper = v.Damper, spring = v.Spring};
    }
    
    /// <summary>
    /// Serializable copy of SoftJointLimit holding limit, bounciness and contact distance, which
    /// convert implicitly in both directions.
    /// </summary>
    [System.Serializable]
    public struct JointLimit {
        public float Limit;
        public float Bounciness;
        public float ContactDistance;
        public static implicit operator JointLimit(SoftJointLimit v) => new JointLimit() {Limit = v.limit, Bounciness = v.bounciness, ContactDistance = v.contactDistance};
        public static implicit operator SoftJointLimit(JointLimit v) => new SoftJointLimit(){limit = v.Limit, bounciness = v.Bounciness, contactDistance = v.ContactDistance};
    }
}
