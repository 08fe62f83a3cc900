using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A fixed ring of prefab instances; a disabled component marks a free slot.
/// </summary>
public class Pool<T> where T : MonoBehaviour
{
	protected int totalObjects;
	protected string objectName;
	protected List<T> pool;
		
	protected int currentNode;
	
	public Pool(int totalObjects, string objectName, Transform prefabObj, Transform parentObj)
	{
		// Set the total number of objects and create a new List
		this.totalObjects = totalObjects;
		this.objectName = objectName;
		pool = new List<T>();
			
		for (int lcv = 0; lcv < totalObjects; lcv++)
		{
			// Create a new object and set its name
			Transform newObj = (Transform)Object.Instantiate(prefabObj);
			newObj.parent = parentObj;
			newObj.name = objectName + " " + lcv;
		
			// Set the object to be disabled
			T component = newObj.GetComponent<T>();
			component.enabled = false;
		
			// Add the object to the List
			pool.Add(newObj.GetComponent<T>());			
		}
		
		currentNode = 0;
	}
	
	/// <summary>
	/// Checks only the slot under the cursor, then advances the cursor. If that slot is busy it
	/// returns null rather than searching, so a request can fail while other slots are free.
	/// </summary>
	public T RequestObject()
	{
		// Grab the current node and check if it is active
		T nodeObject = pool[currentNode];
		
		if (!nodeObject.enabled)
		{
			// If the node isn't active, incremember the counter and return the object
			currentNode++;
			
			if (currentNode >= totalObjects)
			{
				currentNode = 0;
			}
			
			// Enabled here and again by the caller.
			nodeObject.enabled = true;
			return nodeObject;
		}
		
		// If the node is active, increment the counter
		currentNode++;
		
		if (currentNode >= totalObjects)
		{
			currentNode = 0;
		}

		// Return nothing
		return null;
	}
	
	public void ResetPool()
	{
		for (int lcv = 0; lcv < pool.Count; lcv++)
		{
			T component = pool[lcv];
			
			// Set the object to be disabled
			component.enabled = false;
		
			// Move the object off-screen
			pool[lcv].transform.position = new Vector3(-1000f, 0f, 0f);
		}
	}
}
