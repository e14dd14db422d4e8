using UnityEngine;

namespace FENVEVEX
{
	public static class ConfigHelper{

		//Method that allows to get all the Components in a GameObject runtime and call their OnConfigChanged event.
	    public static void FireOnConfigChanged(Transform tr)
	    {
	        InvokeConfigChanged(tr);
	        int childs = tr.childCount;
	        for (int i = 0; i < childs; i++)
	        {
	            Transform child = tr.GetChild(i);
	            // A leaf is notified here; an inner node is notified by the recursive call, which
	            // avoids notifying it twice.
	            if (child.childCount == 0) // if leaf node, fire delegate
	            {
	                InvokeConfigChanged(child);
	            }
	            else // if node has childs, explore
	            {
	                FireOnConfigChanged(child);
	            }
	        }
	    }

	    private static void InvokeConfigChanged(Transform tr)
	    {
	        IConfigurable[] configurables = tr.GetComponents<IConfigurable>();
	        foreach (var mono in configurables)
	        {
	            mono.OnConfigChanged();
	        }
	    }
	}
}
