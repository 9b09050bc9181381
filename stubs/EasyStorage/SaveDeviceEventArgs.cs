// Stand-in for EasyStorage's event argument types (the library itself is not available for MonoGame).
using System;

namespace EasyStorage
{
    public enum SaveDeviceEventResponse { Nothing, Force }

    public class SaveDeviceEventArgs : EventArgs
    {
        public SaveDeviceEventResponse Response { get; set; }
    }

    public class SaveDevicePromptEventArgs : EventArgs
    {
        public bool ShowDeviceSelector { get; set; }
    }

    public class FileExistsCompletedEventArgs : EventArgs
    {
        public FileExistsCompletedEventArgs(bool result, object userState) { Result = result; UserState = userState; }
        public bool Result { get; }
        public object UserState { get; }
    }
}
