using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Contains extension methods for easier child-container editing to ensure creation/destruction of rubble object instances.
/// </summary>
public static class TemplateCollection
{
	#region Helper types

	/// <summary>
	/// Edit token.
	/// </summary>
	public struct EditToken : IDisposable
	{
		#region Fields

		/// <summary>
		/// Specifies a container which holds the children.
		/// </summary>
		public readonly Transform Container;

		/// <summary>
		/// Specifies a template to be used to instantiate new children.
		/// </summary>
		public readonly Transform Template;

		public readonly HideFlags HideFlags;

		/// <summary>
		/// Counter of how many children were added via the AddChild method.
		/// </summary>
		private int m_count;
		#endregion

		#region Properties

		/// <summary>
		/// Count of children added with AddChild method.
		/// </summary>
		public int Count => m_count;
		#endregion

		/// <summary>
		/// Create the Edit Token instance.
		/// </summary>
		/// <param name="container">Parent child container to be editted, will be used as parent for new instances of children added via AddChild method.</param>
		/// <param name="template">Template of new instances of children created via AddChild method.</param>
		public EditToken(Transform container, Transform template, HideFlags hideFlags)
		{
			Container = container;
			Template = template;
			HideFlags = hideFlags;
			m_count = 0;
		}

		/// <summary>
		/// At dispose time deactivate all ready children instances which were not recycled.
		/// </summary>
		public void Dispose()
		{
			for (int index = m_count; index < Container.childCount; index++)
			{
				Container.GetChild(index).gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Add a child item.
		/// </summary>
		/// <returns>A ready child item.</returns>
		public Transform AddChild()
		{
			Transform child = m_count < Container.childCount ? Container.GetChild(m_count) : CreateInstance();
			m_count++;

			// activate the child
			child.gameObject.SetActive(true);

			return child;
		}

		/// <summary>
		/// Create new instance of child.
		/// </summary>
		/// <returns>Ready child instance.</returns>
		private Transform CreateInstance()
		{
			var instance = UnityEngine.Object.Instantiate(Template != null ? Template.gameObject : Container.GetChild(0).gameObject, Container);

			instance.hideFlags = HideFlags;
			return instance.transform;
		}
	}
	#endregion

	/// <summary>
	/// Create new edit token for a given container, which is used for edit the container.
	/// </summary>
	/// <param name="container">Container to be edited.</param>
	/// <param name="template">A template to be used to instantiate newly added children via AddChild method. If null, the first child of the container will be used for instantiation.</param>
	/// <returns>A new EditToken instance.</returns>
	public static EditToken Restart(Transform container, Transform template = null, HideFlags flags = HideFlags.DontSave)
	{
		if (template == null && container.childCount == 0)
		{
			throw new InvalidOperationException("Template parameter must be valid or container must have at least one child, which will be used as template");
		}

		return new EditToken(container, template, flags);
	}

	/// <summary>
	/// Sets exact count of children within parent <paramref name="container"/>. If <paramref name="count"/> is greater
	/// than children count then the extra children will be disabled. If <paramref name="count"/> is greater, then
	/// the extra children will be created by cloning first child existing within the container.
	/// </summary>
	/// <param name="container">Container to be edited.</param>
	/// <param name="count">Count of wanted children.</param>
	public static void SetChildCount(this GameObject container, int count, HideFlags flags = HideFlags.DontSave)
	{
		Transform containerTransform = container.transform;

		int childCount = containerTransform.childCount;

		if (childCount == 0)
		{
			throw new InvalidOperationException(
				"SetChildCount requires container to have at least one child, which will be duplicated to create more children");
		}

		int index;
		int loopEnd = Math.Min(childCount, count);
		for (index = 0; index < loopEnd; index++)
		{
			containerTransform.GetChild(index).gameObject.SetActive(true);
		}


		// if the loop didn't finished due to count limit, then the containerTransform doesn't have enough children
		if (index < count)
		{
			// create first missing child by pure instantiation
			GameObject firstChild = containerTransform.GetChild(0).gameObject;

			for (; index < count; index++)
			{
				GameObject newChild = UnityEngine.Object.Instantiate(firstChild, containerTransform);
				newChild.hideFlags = flags;
				newChild.gameObject.SetActive(true);
			}
		}

		while (index < childCount)
		{
			containerTransform.GetChild(index).gameObject.SetActive(false);
			index++;
		}
	}

	/// <summary>
	/// Destroys child containers.
	/// </summary>
	/// <param name="owner">Container holding the children.</param>
	/// <param name="flags">Only children having all of these flags are destroyed.</param>
	public static void Destroy(this GameObject owner, HideFlags flags = HideFlags.DontSave)
	{
		for (int i = owner.transform.childCount - 1; i >= 0; i--)
		{
			Transform item = owner.transform.GetChild(i);
			if ((item.gameObject.hideFlags & flags) == flags)
			{
				UnityEngine.Object.DestroyImmediate(item.gameObject, true);
			}
		}
	}

	/// <summary>
	/// Ensures that the container has at least given amount of children. If there is not enough, it create new ones
	/// from the template.
	/// </summary>
	/// <param name="owner">Container holding childrens.</param>
	/// <param name="template">A template to be used to instantiate new childrens (if required). If null, the first child 
	/// of the container will be used as the template.</param>
	/// <param name="count">Minimum required childrens.</param>
	/// <param name="flags">The flags to be used when creating/destroying.</param>
	/// <remarks>
	/// The method sets further children state to inactive. I.e., if you call the method as Ensure(owner, null, 5)
	/// and the owner has 7 children, then the last two children will be disabled.
	/// </remarks>
	public static void Ensure(this GameObject owner, GameObject template = null, int count = 0, HideFlags flags = HideFlags.DontSave)
	{
		Ensure<object>(owner, template, count, null, null, flags);
	}

	/// <summary>
	/// Ensures that the container has at least given amount of children. If there is not enough, it create new ones
	/// from the template.
	/// </summary>
	/// <typeparam name="TContext">The type of the context of the setup function. For example, if you intend to call
	/// the method as owner.Ensure(this, 5, Setup) to call setup method Setup(Context context, GameObject go), then
	/// you should use MonoBehaviour that defines Setup as the context.</typeparam>
	/// <param name="owner">Container holding childrens.</param>
	/// <param name="template">A template to be used to instantiate new childrens (if required). If null, the first child 
	/// of the container will be used as the template.</param>
	/// <param name="count">Minimum required childrens.</param>
	/// <param name="flags">The flags to be used when creating/destroying.</param>
	/// <param name="context">The context to be passed to the setup function.</param>
	/// <param name="setupFunc">A setup function to be called on the template when creating a new instance.</param>
	/// <remarks>
	/// The method sets further children state to inactive. I.e., if you call the method as Ensure(owner, null, 5)
	/// and the owner has 7 children, then the last two children will be disabled.
	/// </remarks>
	public static void Ensure<TContext>(this GameObject owner, GameObject template, int count, TContext context, Action<TContext, GameObject> setupFunc, HideFlags flags = HideFlags.DontSave)
	{
		var ownerTransform = owner.transform;
		while (ownerTransform.childCount < count)
		{
			// if no template was passed, uses the first child instead
			if (template == null)
			{
				if (ownerTransform.childCount == 0)
				{
					throw new InvalidOperationException("Cannot instantiate children, template is null and owner has no children");
				}
				template = ownerTransform.GetChild(0).gameObject;
			}

			// creates the new child
			GameObject go = UnityEngine.Object.Instantiate(template, ownerTransform);

			// sets the hide flags
			go.hideFlags = flags;

			// calls the setup function if defined
			setupFunc?.Invoke(context, go);
		}

		// enables first requested children, disables further ones.
		for (int i = 0; i < ownerTransform.childCount; i++)
		{
			ownerTransform.GetChild(i).gameObject.SetActive(i < count);
		}
	}

	public static void Ensure<TContext, TData, TEnumerator>(this GameObject owner, ITemplateItem<TContext, TData> template, TContext context, TEnumerator enumerator, HideFlags flags = HideFlags.DontSave) 
		where TEnumerator : IEnumerator<TData>
	{
		Transform ownerTransform = owner.transform;

		GameObject templateGameObj = null;

		int index = 0;
		while (enumerator.MoveNext())
		{
			GameObject asset;
			if (index >= ownerTransform.childCount)
			{
				GetTemplateObject(ownerTransform, template, ref templateGameObj);
				asset = UnityEngine.Object.Instantiate(templateGameObj, ownerTransform);
				asset.hideFlags = flags;
			}
			else
			{
				asset = ownerTransform.GetChild(index).gameObject;
			}

			// activate the asset
			asset.SetActive(true);

			asset.GetComponent<ITemplateItem<TContext, TData>>().Set(context, enumerator.Current);
			index++;
		}

		// disable further assets
		for (; index < ownerTransform.childCount; index++)
		{
			ownerTransform.GetChild(index).gameObject.SetActive(false);
		}
	}


	/// <summary>
	/// Ensures that the container has an active child for every enumerated item and sets each item up with <paramref name="setter"/>.
	/// Further children are deactivated.
	/// </summary>
	/// <typeparam name="TData">Type of the enumerated items.</typeparam>
	/// <param name="setter">Initializer called for every active child with its item.</param>
	/// <param name="container">Container holding the children.</param>
	/// <param name="template">A template to be used to instantiate new children. If null, the first child of the container is used.</param>
	/// <param name="enumerator">Enumerator of the items.</param>
	/// <param name="flags">The flags to be used when creating.</param>
	public static void EnsureItems<TData>(this ITemplateInitializer<TData> setter, GameObject container, GameObject template, IEnumerator<TData> enumerator, HideFlags flags = HideFlags.DontSave)
		=> EnsureItems<TData, IEnumerator<TData>>(setter, container, template, enumerator, flags);

	public static void EnsureItems<TData, TEnumerator>(this ITemplateInitializer<TData> setter, GameObject container, GameObject template, TEnumerator enumerator, HideFlags flags = HideFlags.DontSave)
		where TEnumerator : IEnumerator<TData>
	{
		Transform containerTransform = container.transform;
		GameObject templateGameObj = null;

		int index = 0;
		while (enumerator.MoveNext())
		{
			GameObject asset;
			if (index >= containerTransform.childCount)
			{
				// check if we have already cached or found the template, otherwise find the template
				if (templateGameObj == null)
				{
					// if template was not defined, use the first existing child
					if (template != null)
					{
						templateGameObj = template;
					}
					else if (container.transform.childCount > 0)
					{
						templateGameObj = container.transform.GetChild(0).gameObject;
					}
					else
					{
						throw new InvalidOperationException("Cannot instantiate children, template is null and owner does not have any children");
					}
				}

				// instantiate the template instance
				asset = UnityEngine.Object.Instantiate(templateGameObj, containerTransform);
				asset.hideFlags = flags;
			}
			else
			{
				asset = containerTransform.GetChild(index).gameObject;
			}

			// activate the asset
			asset.SetActive(true);

			setter.Setup(asset, enumerator.Current);

			index++;
		}

		// disable further assets
		for (; index < containerTransform.childCount; index++)
		{
			containerTransform.GetChild(index).gameObject.SetActive(false);
		}
	}
	
	private static void GetTemplateObject<TComponent>(Transform owner, TComponent template, ref GameObject templateGameObj)
		where TComponent : class
	{
		if (templateGameObj == null)
		{
			if (template == null)
			{
				if (owner.childCount > 0)
				{
					template = owner.GetChild(0).GetComponent<TComponent>();
				}

				if (template == null)
				{
					throw new InvalidOperationException("Cannot instantiate children, template is null and owner does not have first child with required component of " + typeof(TComponent).Name);
				}
			}

			templateGameObj = ((Component)(object)template).gameObject;
		}
	}
}
