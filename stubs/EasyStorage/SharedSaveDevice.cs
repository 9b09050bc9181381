// Stand-in for EasyStorage's SharedSaveDevice (save devices over XNA's Storage, which MonoGame lacks):
// the "device" is a folder under the user's local application data, one sub-folder per container name.
// The game subscribes DeviceSelected only after PromptForDevice returns (SplashScene.Prompt), so the selection
// is reported on the next Update; file calls then finish inside the call. Update may run twice a frame
// (component and AeternumGame.Update): the selection is raised once.
using System;
using System.IO;
using Microsoft.Xna.Framework;

namespace EasyStorage
{
    public class SharedSaveDevice : GameComponent
    {
        string folder;
        bool prompted;

        public SharedSaveDevice() : base(null) { }

        public event EventHandler<EventArgs> DeviceSelected;
#pragma warning disable CS0067 // never raised: a folder has no selector to cancel and is never unplugged
        public event EventHandler<SaveDeviceEventArgs> DeviceSelectorCanceled;
        public event EventHandler<SaveDeviceEventArgs> DeviceDisconnected;
        public event EventHandler<SaveDevicePromptEventArgs> DeviceReselectPromptClosed;
#pragma warning restore CS0067
        public event EventHandler<FileExistsCompletedEventArgs> FileExistsCompleted;

        public bool IsReady => folder != null;

        public void PromptForDevice() => prompted = true;

        public override void Update(GameTime gameTime)
        {
            if (!prompted) return;
            prompted = false;
            folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            DeviceSelected?.Invoke(this, EventArgs.Empty);
        }

        string PathOf(string container, string file) => Path.Combine(folder, container, file);

        public void FileExistsAsync(string container, string file, object userState)
        {
            FileExistsCompleted?.Invoke(this, new FileExistsCompletedEventArgs(File.Exists(PathOf(container, file)), userState));
        }

        public void LoadAsync(string container, string file, Action<Stream> loadAction)
        {
            using (var stream = File.OpenRead(PathOf(container, file)))
                loadAction(stream);
        }

        public void SaveAsync(string container, string file, Action<Stream> saveAction)
        {
            Directory.CreateDirectory(Path.Combine(folder, container));
            using (var stream = File.Create(PathOf(container, file)))
                saveAction(stream);
        }
    }
}
