/*
 * Holds a quest area's cell nodes and the deposit surfaces that come from them. It builds hash-set
 * lookups lazily on first use, and editor validation keeps the deposits list equal to the distinct
 * deposits reached through the nodes' landing sites.
 */
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;

public class QuestArea : MonoBehaviour {
	[NotNull, SerializeField]
	private CellNode[] m_nodes = EmptyArray<CellNode>.Value;
	[NotNull, SerializeField, Tooltip("Must be derived from Nodes. Click the Fix button to autofill.")]
	private DepositLocationSurface[] m_deposits = EmptyArray<DepositLocationSurface>.Value;

	[CanBeNull] private System.Collections.Generic.HashSet<CellNode> m_nodeSet;
	[CanBeNull] private System.Collections.Generic.HashSet<DepositLocationSurface> m_depositSet;

	public System.ReadOnlySpan<CellNode> CellNodes => m_nodes;
	public System.ReadOnlySpan<DepositLocationSurface> Deposits => m_deposits;

	/// <summary>
	/// The set is built on first access and cached; OnValidate drops the cache so edits in the
	/// editor are picked up.
	/// </summary>
	public System.Collections.Generic.HashSetReader<CellNode> CellNodeLookup => m_nodeSet ?? (m_nodeSet = new System.Collections.Generic.HashSet<CellNode>(m_nodes));
	public System.Collections.Generic.HashSetReader<DepositLocationSurface> DepositLookup => m_depositSet ?? (m_depositSet = new System.Collections.Generic.HashSet<DepositLocationSurface>(m_deposits));

	[Validate("Cell Nodes must not contain duplicate entries")]
	protected bool CellNodesDistinct => ArrayExtensions.IsDistinct(new System.Collections.Generic.ArrayReader<CellNode>(m_nodes));

	/// <summary>
	/// Passing true also collects nodes on inactive children.
	/// </summary>
	private void Reset() {
		m_nodes = GetComponentsInChildren<CellNode>(true);
	}

	private void OnValidate() {
		m_nodeSet = null;
		m_depositSet = null;
	}

	[Validate, UsedImplicitly]
	private ValidationErrors ValidateDeposits() {
		var fail = ValidationErrors.None;
		// Null nodes are skipped, landing sites without LandingSiteDeposits add nothing, and
		// Distinct removes surfaces shared between sites.
		var deposits = m_nodes.Where(n => n != null)
			.SelectMany(n => n.LandingSites)
			.SelectMany(site => site.TryGetComponent(out LandingSiteDeposits comp) ? comp.Deposits : EmptyArray<DepositLocationSurface>.Value)
			.Distinct()
			.ToArray();

		if(!deposits.EqualsElements(m_deposits)) {
			fail += ValidationErrors.Create("Deposits must correspond to the Nodes list", true);
		}

		// The list is overwritten only when a fix is requested, and otherwise the error is just
		// reported.
		if(fail.HasErrors && ValidateAttribute.ApplyFix) {
			m_deposits = deposits;
		}
		
		return fail;
	}
}
