/*
 * Runs an AI behavior tree on one main thread. Each frame, while AI is enabled and not paused, it
 * starts the thread at the root node if the stack is empty, then ticks the nodes. Turning AI off
 * in dev settings stops the thread, and so does disabling the component. Inspector properties list
 * the node stacks for debugging.
 */
using System.Linq;

using UnityEngine;

public abstract class AiBrain : Brain
{
	[NotNull]
	[SerializeField] private MonoBehaviour m_debug;

	protected abstract AiNode RootNode { get; }

	protected virtual bool IsAIEnabled => !DevSettings.Instance.DisableAI;
	public bool IsPaused { get => m_isPaused; set => m_isPaused = value; }
	public AiThread MainThread => m_mainThread;

	[Button(ButtonFlags.Playmode, Order = 1000)]
	public override void Restart()
	{
		// Restart acts only on a running thread; an empty stack is started by Update instead.
		if (IsAIEnabled && m_mainThread.StackSize > 0)
			m_mainThread.Restart();
	}

	[Title("Runtime")]
	[DisplayPlay]
	private System.Collections.IEnumerable Stack => Enumerable.Range(0, m_mainThread.StackSize).Select(s => m_mainThread.Stack[s].Node.ToString());

	[DisplayPlay]
	private System.Collections.IEnumerable ChildrenThreads => m_mainThread.Children.Select(t => Enumerable.Range(0, t.StackSize).Select(s => t.Stack[s].Node.ToString()));

	protected AiThread m_mainThread = new AiThread();
	private bool m_isPaused;

	protected virtual void Reset()
	{
		// Reuses an existing debug component, or adds one if none is present.
		m_debug = TryGetComponent<AiBrainDebug>(out var debug) ? debug : gameObject.AddComponent<AiBrainDebug>();
	}

	protected virtual void OnDisable()
	{
		m_mainThread.Stop();
	}

	private void Update()
	{
		m_debug.enabled = DevSettings.Instance.DebugAI;

		if (!IsAIEnabled)
		{
			if (m_mainThread.StackSize > 0)
				m_mainThread.Stop();
		}
		else if (!m_isPaused)
		{
			if (m_mainThread.StackSize == 0)
			{
				// The brain passes itself as context, and Subscribe and AiEvent read it back
				// through AiThread.Current.
				m_mainThread.Start(name, RootNode, this);
			}
			m_mainThread.TickNodes();
		}
	}
}
