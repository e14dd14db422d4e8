using UnityEngine;

namespace FENVEVEX
{
    /// <summary>
    /// Desktop version: neither Show overload displays anything, so no button callback reaches
    /// goName or methodName.
    /// </summary>
    public class PHMessageBox : IMessageBox {
        public PHMessageBox() {
        }

        override public void Show(string title, string body, string acceptButtonLabel) {
        }

        override protected void Show(string title, string body, string[] buttonsLabels,
                                           string goName, string methodName) {
        }
    }
}
