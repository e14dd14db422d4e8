/*
 * On Start, scrolls the level map horizontally so the button of the chosen level sits at this
 * transform's origin. The button is found by tag and LevelButton.buttonLevel. The content's x is
 * clamped between its offsetMin.x and offsetMax.x, read while searching.
 */
using UnityEngine;
using UnityEngine.UI;
using FENVEVEX;

namespace SynoRo
{
	public class ProgressMap : MonoBehaviour 
	{
		public GameObject content;

		private GameObject[] buttons;

		private float limitLeftX;
		private float limitRightX;

		void Start()
		{
			
			// Example: last played 4 gives 5; if the saved current level is also 5 the map centres
			// on 5, otherwise on 4.
			int currentLevel = SynoRoRoot.LastLevelPlayed + 1;
            
            if(currentLevel > 1 && currentLevel != PersistentData.CurrentLevel)
            {
                currentLevel = currentLevel - 1;
            }

			GameObject buttonLevel = FindButtonForCurrentLevel(currentLevel);

            CenterMapInCurrentLevel(buttonLevel);

		}
		
		private GameObject FindButtonForCurrentLevel(int currentLevel)
		{
			GameObject buttonLevel = null;

			// This search also records the clamp limits that CenterMapInCurrentLevel reads, so it
			// must run first.
			buttons = GameObject.FindGameObjectsWithTag("Button_ProgressMap");

			RectTransform contentRect = content.GetComponent<RectTransform>(); 
			
			limitLeftX = contentRect.offsetMin.x;
			limitRightX = contentRect.offsetMax.x;

			foreach( GameObject btn in buttons)
			{				
				LevelButton lb = btn.GetComponent<LevelButton>();
				if(lb.buttonLevel == currentLevel)
				{
					buttonLevel = btn;
					break;
				}

			}
			return buttonLevel;
		}
        
       
        private void CenterMapInCurrentLevel(GameObject buttonLevel)
		{
			Vector3 contentPos = this.transform.InverseTransformPoint(content.transform.position);
			Vector3 buttonPos = this.transform.InverseTransformPoint(buttonLevel.transform.position);
			
			// Offset that would move the button onto this transform's origin, expressed in this
			// transform's local space.
			Vector3 newPosition = contentPos - buttonPos;
			
			if(newPosition.x > limitLeftX)
			{
				newPosition.x = limitLeftX;
			}
			else if(limitRightX < newPosition.x)
			{
				newPosition.x = limitRightX;
			}
			
			// Only x is moved; y and z keep the content's current world values.
			content.transform.position = new Vector3(this.transform.TransformPoint(newPosition).x, content.transform.position.y, content.transform.position.z);
		}
	}
}
