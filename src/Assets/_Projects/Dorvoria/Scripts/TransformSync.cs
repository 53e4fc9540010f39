/*
 * Replicates a transform's position and rotation from server to clients. On the server,
 * FixedUpdate samples the transform each sync interval and, when it changed beyond the thresholds,
 * shifts the current snapshot into m_previous and bumps CurrentVersion, so Serialize sends both
 * snapshots with that version. On clients, Deserialize queues received snapshots by version, and
 * FixedUpdate interpolates between two queued states and writes the result to the synced
 * transform, whose rigid body is kept kinematic while enabled.
 */
using UnityEngine;
using UnityEngine.Networking;

public class TransformSync : NetworkStateComponent
{
		public struct Snapshot : INetworkSerializable
		{
				/// <summary>
				/// 4 bytes for the packed orientation plus 12 for three position floats;
				/// Deserialize must read in the same order Serialize writes.
				/// </summary>
				public const int SizeInBytes = 4 + 12;

				public QTransform Transform;

				public void Serialize(NetworkWriter writer)
				{
						writer.WriteUInt32(QuaternionPack.Pack(Transform.Orientation));
						writer.WriteVector3(Transform.Position);
				}

				public void Deserialize(NetworkReader reader)
				{
						Transform.Orientation = QuaternionPack.Unpack(reader.ReadUInt32());
						Transform.Position = reader.ReadVector3();
				}

				public void InterpolateTo(Snapshot target, float t)
				{
						Transform.Orientation = Quaternion.Slerp(Transform.Orientation, target.Transform.Orientation, t);
						Transform.Position = Vector3.Lerp(Transform.Position, target.Transform.Position, t);
				}
		}

		[NotNull]
		[SerializeField]
		private Transform m_syncedTransform = default;

		[SerializeField]
		[Tooltip("Shortest interval between sending two snapshots")]
		private float m_syncInterval = 0.2f;

		[SerializeField]
		[Tooltip("The rigid body will be set to kinematic on clients")]
		private Rigidbody m_rigidBody = default;

		[SerializeField]
		private float m_positionThreshold = 0.05f;

		private Snapshot m_current;
		private Snapshot m_previous;
		private float m_serverElapsed = 0f;

		private int m_clientVersion = 0;
		private ClientInterpolationQueue<Snapshot> m_clientQueue = new ClientInterpolationQueue<Snapshot>();
		private bool m_clientOriginalBodyState;

		[Validate("Rigid body must be set to the body present on the synced transform")]
		private bool RigidBodyIsSet => m_syncedTransform == null || m_rigidBody == m_syncedTransform.gameObject.GetComponent<Rigidbody>();

		protected override void Reset()
		{
				base.Reset();

				if (m_syncedTransform == null)
				{
						m_syncedTransform = transform;
				}

				m_syncedTransform.TryGetComponent(out m_rigidBody);
		}

		private void OnEnable()
		{
				if (!NetworkServer.active)
				{
						// Rigid bodies must be set to kinematic on clients so that interpolations are smooth
						if (m_syncedTransform.TryCacheComponent(ref m_rigidBody))
						{
								m_clientOriginalBodyState = m_rigidBody.isKinematic;
								m_rigidBody.isKinematic = true;
						}
						else
						{
								Debug.LogErrorFormat("Missing rigid body on {0}", m_syncedTransform.gameObject);
						}
				}

				// We need a small boost to push the first snapshot
				m_serverElapsed = m_syncInterval * 2f;
				m_clientQueue.Clear();
		}

		private void OnDisable()
		{
				if (!NetworkServer.active && m_rigidBody != null)
				{
						// Restore the rigidbody state
						m_rigidBody.isKinematic = m_clientOriginalBodyState;
				}
		}

		private void FixedUpdate()
		{
				if (NetworkServer.active)
				{
						m_serverElapsed += Time.fixedDeltaTime;
						if (m_serverElapsed > m_syncInterval)
						{
								m_serverElapsed = 0f;

								Snapshot current = GetCurrentState();

								if (!Equals(ref m_current, ref current))
								{
										// Handling changes
										m_previous = m_current.Transform.Orientation.IsZero() ? current : m_current;
										m_current = current;
										CurrentVersion++;
								}
						}
				}
				else if (m_clientQueue.TryGetStates(Time.fixedDeltaTime / m_syncInterval, out var oldState, out var newState, out float t))
				{
						oldState.InterpolateTo(newState, t);

						ApplyState(ref oldState);
				}
		}

		private Snapshot GetCurrentState()
		{
				Snapshot result = default;
				result.Transform.Position = m_syncedTransform.position;
				result.Transform.Orientation = m_syncedTransform.rotation;

				return result;
		}

		private void ApplyState(ref Snapshot state)
		{
				var transform = state.Transform;
				transform.AssignTo(m_syncedTransform);
		}

		private bool Equals(ref Snapshot left, ref Snapshot right)
		{
				// Rotations count as equal only when they pack to the same value, so changes below
				// the packing precision are not sent.
				return left.Transform.Position.NearEqual(right.Transform.Position, m_positionThreshold)
					&& QuaternionPack.Pack(left.Transform.Orientation) == (QuaternionPack.Pack(right.Transform.Orientation));
		}

		#region Network

		protected override int GetVersion()
		{
				// Return the state version so that the system will send us while we have new data
				return CurrentVersion;
		}

		protected override float GetPriority(int clientConnectionId, GameObject player, Vector3 playerPosition)
		{
				float distanceSqrt = Vector3.Distance(playerPosition, transform.position);
				// Grows with distance d from 1 toward 2: d 0 gives 1, d 50 gives 1.5.
				return 1f + distanceSqrt / (50f + distanceSqrt);
		}

		protected override bool Serialize(int clientConnectionId, NetworkWriter writer, int availableSpace, ref ServerCustomData customData)
		{
				// Needs the 4-byte version plus two snapshots, 4 + 16 × 2 = 36 bytes; otherwise
				// nothing is written.
				if (availableSpace >= 4 + Snapshot.SizeInBytes * 2)
				{
						writer.WriteInt32(CurrentVersion);

						m_previous.Serialize(writer);
						m_current.Serialize(writer);

						return true;
				}

				return false;
		}

		protected override void Deserialize(NetworkReader reader)
		{
				int version = reader.ReadInt32();
				m_previous.Deserialize(reader);
				m_current.Deserialize(reader);

				// Sometimes we receive a message that represent a state that is way ahead, so these will fill gaps in one version
				if (m_clientVersion < (version - 1))
						m_clientQueue.Push(m_previous, false);
				if (m_clientVersion < version)
						m_clientQueue.Push(m_current, false);

				m_clientVersion = version;
		}

		#endregion
}
