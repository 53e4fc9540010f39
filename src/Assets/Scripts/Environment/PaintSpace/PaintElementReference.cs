/*
 * Holds a serialized list of paint elements that other code can read.
 */
using UnityEngine;

public class PaintElementReference : MonoBehaviour
{
	public ArrayReader<PaintElementBase> Elements => m_elements;

	[NotNull, SerializeField] private PaintElementBase[] m_elements = EmptyArray<PaintElementBase>.Value;
}
