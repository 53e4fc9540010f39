/*
 * Scrolls the texture of MovingSoil's renderer over time by setting the offset to elapsed seconds
 * times Scrollx and Scrolly; for example, the offset is (2, 2) after 4 seconds at 0.5.
 */
using UnityEngine;

public class DrillSoil : MonoBehaviour
{
  public GameObject MovingSoil;
  Renderer rend;

  public float Scrollx = 0.5f;
  public float Scrolly = 0.5f;

  void Start()
  {
    rend = MovingSoil.GetComponent<Renderer>();
  }

  void Update()
  {
    float OffsetX = Time.time * Scrollx;
    float OffsetY = Time.time * Scrolly;
    rend.material.mainTextureOffset = new Vector2(OffsetX, OffsetY);
  }
}
