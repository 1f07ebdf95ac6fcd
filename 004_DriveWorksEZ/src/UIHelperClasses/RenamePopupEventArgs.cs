using System;

namespace DriveWorksEZ.UIHelperClasses
{
    /// <summary>
    /// Asks for a name: the rename popup shows Value and hands the name chosen to SaveAction with CustomData.
    /// </summary>
    public class RenamePopupEventArgs : EventArgs
    {
        public RenamePopupType PopupType { get; set; }

        public string Value { get; set; }

        public Action<object, string> SaveAction { get; set; }

        public object CustomData { get; set; }
    }
}
