using UnityEngine;

/// <summary>
/// Destroys after hit by blast wave
/// </summary>
public class BlastWaveDespawn : BlastWaveBehaviour
{
    public override void OnHit(BlastWave blastWave)
    {
        gameObject.SetActive(false);
        Destroy(gameObject);
    }
}
