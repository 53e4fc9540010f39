/*
 * Component on a destroyed-armor prefab; OnSpawn receives the player's animator and does nothing
 * here.
 */
using UnityEngine;

public class ArmorDestroyedModel : MonoBehaviour
{
	public void OnSpawn(Animator playerAnimator)
	{
	}
}
