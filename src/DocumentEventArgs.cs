using System;

namespace quameVik.CoreCefSharp
{
    public class DocumentEventArgs : EventArgs
    {
        public string EventType;

        /// <summary>
        ///     Gets or sets the X mouse position
        /// </summary>
        public int X;

        /// <summary>
        ///     Gets or sets the Y mouse position
        /// </summary>
        public int Y;

        /// <summary>
        ///     Gets or sets the contents of the element that was clicked
        /// </summary>
        public object Contents;

        public DocumentEventArgs()
        {
        }
    }
}
