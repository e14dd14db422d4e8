using UnityEngine;

namespace FENVEVEX
{
    /// <summary>
    /// Desktop version: sharing does nothing here.
    /// </summary>
    public class PHAppShare : IAppShare {
        public PHAppShare() {
        }

        override public void Share(string shareText) {
        }

        override public void ShareWithImage() {
            var path = Application.persistentDataPath + "/" + ImageName;
        }
    }
}
