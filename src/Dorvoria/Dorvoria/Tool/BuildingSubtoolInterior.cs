/*
 * Places interior grid modules inside grid containers using a ghost preview. Each HandlePlacement
 * call reads rotation input and has SetPreviewInteriorPlacement snap the preview to the nearest
 * free, floor-supported, visible spot near where the tool's forward ray hits a container. It then
 * colors the preview by area emptiness and inventory, and builds on fire input. The container is
 * found by a parent lookup or, under a Drillship, by a bounds test against its child containers.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

public class BuildingSubtoolInterior : BuildingSubtoolGridModule
{
	public static readonly float InteriorBuildRadius = 10.0f;
	/// <summary>
	/// Static scratch list shared by every instance; it is filled and used only inside
	/// TryGetGridContainer's Temporary scope.
	/// </summary>
	private static List<GridContainer> m_tmpContainers = new List<GridContainer>(6);

	/// <summary>
	/// Quarter-turn counter that grows without bound; the preview yaw is 90 * m_rotation degrees,
	/// so the first preview is already turned 90°.
	/// </summary>
	private int m_rotation = 1;

	public override bool IsSelectable(GameObject target, ItemVariant item)
	{
		// A null target means nothing is aimed at, so only the item decides.
		return (target == null || IsValidTarget(target, true)) && IsPlaceable(item);
	}

	public override bool IsValidTarget(GameObject target, bool forPlacement)
	{
		// Default modules are never valid; damaged or destroyed ones are rejected only when
		// forPlacement is true.
		if (target.TryGetComponentSafe(out GridModule module) &&
		    (!forPlacement || !IsDamaged(module) && !IsDestroyed(module)) && !module.IsDefaultModule)
		{
			return CanBuildInside(module.Container);
		}

		return false;
	}

	protected override bool HandlesModule(GridModule module)
	{
		return module.IsInteriorModule;
	}

	public override void HandlePlacement(GameObject targetObj)
	{
		base.HandlePlacement(targetObj);

		GridModule removeModule = RemovalTarget.TryGetComponentSafe<GridModule>();
		GridModule prefab = GetPrefab(PlacementItem).TryGetComponentSafe<GridModule>();
		bool isPlaceable = false;
		if (Tool.HasInput && Tool.Input.Reload.triggered)
		{
			m_rotation++;
		}

		if (Preview != null)
		{
			// This is read before SetPreviewInteriorPlacement reparents the preview, so it
			// reflects the parent from the previous call.
			GridContainer container = Preview.transform.parent.GetComponentInParent<GridContainer>();
			Preview.gameObject.SetLayerRecursive(Layers.Ghost);
			Preview.gameObject.SetActive(true);
			Color color = PreviewColorFail;
			if (SetPreviewInteriorPlacement(Tool.Physics, Preview, transform, prefab, m_rotation, Tool.User.gameObject))
			{
				// Besides the snap search, the area under the preview's grid bounds must also pass
				// the subtool's own emptiness check.
				if (IsAreaEmpty(container, new GridPlacement(Preview.transform).CalculateBounds(prefab.Size)))
				{
					isPlaceable = Inventory.Contains(PlacementItem.Item);
					color = isPlaceable ? PreviewColorDefault : PreviewColorMissingModule;
				}
			}

			SetPreviewColor(Preview, color);
		}

		if (isPlaceable && Tool.HasFireInput && Tool.Input.Fire.triggered)
		{
			BuildModule(prefab, removeModule, new GridPlacement(Preview.transform),
				Preview.transform.parent);
		}
	}

	private static bool IsVisible(PhysicsScene physics, Transform transform, GridContainer container,
		Vector3 localPosition)
	{
		// Visible means nothing on the tool raycast mask lies on the segment from the tool to the
		// point.
		Vector3 direction = container.transform.TransformPoint(localPosition) - transform.position;
		return !physics.Raycast(transform.position, direction.normalized, direction.magnitude,
			Layers.MaskToolRaycast, QueryTriggerInteraction.Ignore);
	}

	private static bool TryGetGridContainer(GameObject hit, Vector3 worldPosition, out GridContainer result)
	{
		if (hit.TryGetComponentInParent(out result))
		{
			return true;
		}

		if (hit.TryGetComponentInParent(out Drillship drillship))
		{
			using (m_tmpContainers.Temporary())
			{
				drillship.gameObject.GetComponentsInChildren(true, m_tmpContainers);
				foreach (GridContainer container in m_tmpContainers)
				{
					Vector3 localPosition = container.transform.InverseTransformPoint(worldPosition);
					Bounds localBounds = new Bounds();
					// Cells are 0.5 units, so the local extent is Size * 0.5. Expand(0.5) adds
					// 0.25 per side, so Size (4,2,4) gives -0.25..2.25 in x.
					localBounds.SetMinMax(Vector3.zero, container.Size * 0.5f);
					localBounds.Expand(0.5f);
					if (localBounds.Contains(localPosition))
					{
						result = container;
						return true;
					}
				}
			}
		}

		result = null;
		return false;
	}

	private static bool SetPreviewInteriorPlacement(PhysicsScene physics, GameObject preview, Transform transform,
		GridModule prefab, int rotation, GameObject user)
	{
		Vector3 requestedPivotOffset = prefab.Size * 0.5f * 0.5f;
		Vector3 placementPivotOffset = prefab.Size * 0.5f;
		Quaternion worldRotation = Quaternion.AngleAxis(90 * rotation, Vector3.up) *
		                           Quaternion.LookRotation(Vector3.Cross(transform.right, Vector3.up), Vector3.up);
		Vector3 placementOffset = worldRotation * requestedPivotOffset;
		// This is the fallback pose, floating ahead of the tool and used when no container is hit.
		Vector3 worldPosition = transform.position + transform.forward * placementPivotOffset.magnitude -
		                        placementOffset;

		if (!physics.Raycast(transform.position, transform.forward, out RaycastHit hit,
			    InteriorBuildRadius, Layers.MaskToolRaycast, QueryTriggerInteraction.Ignore) ||
		    !TryGetGridContainer(hit.collider.gameObject, hit.point, out GridContainer container) ||
		    !CanBuildInside(container, user))
		{
			// On a miss the preview is parented to the tool and hidden.
			preview.transform.SetPositionAndRotation(worldPosition, worldRotation);
			preview.transform.SetParent(transform);
			preview.SetActive(false);
			return false;
		}

		Quaternion localRotation = Quaternion.Inverse(container.transform.rotation) * worldRotation;
		// Yaw is snapped to container-relative quarter turns, for example 130° becomes round(1.44)
		// * 90 = 90°.
		localRotation = Quaternion.Euler(0.0f, Mathf.Round(localRotation.eulerAngles.y / 90.0f) * 90.0f, 0.0f);
		// Rotation can make components negative: size (2,1,4) turned 90° becomes (4,1,-2).
		Vector3I blockSize = Vector3I.Round(localRotation * prefab.Size);
		Vector3 localPosition = container.transform.InverseTransformPoint(transform.position +
			transform.forward * (hit.distance - 0.05f));
		Vector3I blockPosition = Vector3I.Round(localPosition / 0.5f);
		blockPosition = Vector3I.Clamp(blockPosition, Vector3I.Zero, container.Size - Vector3I.One);
		blockPosition.y = container.GetFloorLevel(blockPosition);

		float minDistanceSqr = float.MaxValue;
		Vector3I blockDirection = Vector3I.Sign(blockSize);
		Vector3I searchArea = Vector3I.Abs(blockSize);
		// Origins are limited so the block stays inside the container: for a container x size of
		// 10 and blockSize.x -2, the range is 2..10.
		Vector3I blockMin = Vector3I.Max(Vector3I.Zero, -blockSize);
		Vector3I blockMax = Vector3I.Min(container.Size, container.Size - blockSize);

		Vector3I newBlockPosition = Vector3I.Round(localPosition / 0.5f -
		                                           new Vector3(blockSize.x * 0.5f, 0.0f, blockSize.z * 0.5f));
		newBlockPosition.y = blockPosition.y;
		newBlockPosition = Vector3I.Clamp(newBlockPosition, blockMin, blockMax);
		// Candidates step back from the hit cell against blockDirection, up to |blockSize| cells
		// per axis. The one whose center is closest to the hit point wins.
		for (int x = 0; x <= searchArea.x; x++)
		{
			for (int z = 0; z <= searchArea.z; z++)
			{
				Vector3I loopPosition = blockPosition + new Vector3I(-x, 0, -z) * blockDirection;
				Vector3 newLocalTarget = loopPosition + blockSize * 0.5f;
				float distanceSqr = (newLocalTarget * 0.5f - localPosition).sqrMagnitude;
				// The Min/Max equalities test that the candidate lies in blockMin..blockMax.
				if (distanceSqr < minDistanceSqr &&
				    Vector3I.Min(loopPosition, blockMin) == blockMin &&
				    Vector3I.Max(loopPosition, blockMax) == blockMax &&
				    container.IsAreaEmpty(loopPosition, blockSize, false) &&
				    container.HasFloorSupport(loopPosition, blockSize) &&
				    IsVisible(physics, transform, container, newLocalTarget * 0.5f))
				{
					newBlockPosition = loopPosition;
					minDistanceSqr = distanceSqr;
				}
			}
		}

		// If the search found nothing but the centered fallback is visible, the preview still
		// snaps into the container, yet the result is false.
		if (minDistanceSqr < float.MaxValue ||
		    IsVisible(physics, transform, container, (newBlockPosition + blockSize * 0.5f) * 0.5f))
		{
			preview.transform.localRotation = localRotation;
			preview.transform.localPosition = newBlockPosition * 0.5f;
			// With worldPositionStays false, the local values set above become container-local.
			preview.transform.SetParent(container.transform, false);
		}
		else
		{
			preview.transform.SetPositionAndRotation(worldPosition, worldRotation);
			preview.transform.SetParent(transform);
		}

		return minDistanceSqr < float.MaxValue;
	}
}
