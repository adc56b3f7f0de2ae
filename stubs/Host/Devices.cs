// Stand-in for the phone's platform services (the Android head's PlatformTools and AudioManager):
// storage in a folder of this machine, a copy for a thumbnail, and a microphone and speaker that
// write and "play" files without sound.
using System;
using System.IO;
using System.Threading.Tasks;
using CaldaNo.Helpers;
using Xamarin.Forms;

namespace CaldaNo.Host
{
    public class HostPlatformTools : IPlatformTools
    {
        readonly Phone phone;
        public HostPlatformTools(Phone phone) { this.phone = phone; }

        public string GetStoragePath() => phone.StoragePath;

        public string GetVersion() => typeof(HostPlatformTools).Assembly.GetName().Version.ToString(3);

        public Task<bool> CreateThumbnail(string source, string destination, int width)
        {
            try
            {
                File.Copy(source, destination, true);
                return Task.FromResult(true);
            }
            catch (Exception)
            {
                return Task.FromResult(false);
            }
        }

        public void Quit() => phone.Quit();
    }

    public class HostAudioManager : IAudioManager
    {
        readonly Phone phone;
        string recordingPath;
        public HostAudioManager(Phone phone) { this.phone = phone; }

        public bool canRecord => true;
        public bool isRecording { get; private set; }
        public bool isPlaying { get; private set; }
        public string lastError { get; private set; }
        public Action onPlaybackStarted { get; set; }
        public Action onPlaybackStopped { get; set; }
        public Action onRecordingStarted { get; set; }
        public Action onRecordingStopped { get; set; }

        public bool StartRecording(string fileName)
        {
            try
            {
                recordingPath = Path.Combine(Storage.Path, fileName);
                File.WriteAllText(recordingPath, "stand-in microphone, started " + DateTime.Now.ToString("o") + "\n");
                isRecording = true;
                phone.Log("[microphone] recording to " + fileName);
                onRecordingStarted?.Invoke();
                return true;
            }
            catch (Exception e)
            {
                lastError = e.Message;
                return false;
            }
        }

        public bool StopRecording()
        {
            if (!isRecording) return false;
            File.AppendAllText(recordingPath, "stopped " + DateTime.Now.ToString("o") + "\n");
            isRecording = false;
            phone.Log("[microphone] stopped");
            onRecordingStopped?.Invoke();
            return true;
        }

        public bool StartPlaying(string fileName)
        {
            var path = Path.Combine(Storage.Path, fileName);
            if (!File.Exists(path))
            {
                lastError = "File not found: " + fileName;
                return false;
            }
            isPlaying = true;
            phone.Log("[speaker] playing " + fileName);
            onPlaybackStarted?.Invoke();
            // The clip "ends" after a second, as a short recording would.
            Device.StartTimer(TimeSpan.FromSeconds(1), () => { if (isPlaying) StopPlaying(); return false; });
            return true;
        }

        public bool StopPlaying()
        {
            if (!isPlaying) return false;
            isPlaying = false;
            phone.Log("[speaker] stopped");
            onPlaybackStopped?.Invoke();
            return true;
        }
    }
}
