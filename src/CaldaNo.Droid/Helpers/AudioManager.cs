/*
 * Records microphone audio to AAC in an MPEG-4 file and plays saved files back, using one
 * MediaRecorder and one MediaPlayer that the constructor creates and every later call reuses. File
 * names are resolved under Storage.Path. The start and stop methods return true on success and
 * false when an Android call throws, and they raise the matching callback only after the state
 * flag is set. Both objects are reset after a stop or a failure so the next start can set them up
 * again. The player's Completion event calls StopPlaying, so reaching the end of a file clears
 * isPlaying and fires onPlaybackStopped.
 */
using Android.Media;
using CaldaNo.Helpers;
using System;
using System.IO;

[assembly: Xamarin.Forms.Dependency(typeof(CaldaNo.Droid.Helpers.AudioManager))]

namespace CaldaNo.Droid.Helpers
{
    class AudioManager : IAudioManager
    {
        MediaRecorder recorder = null;
        MediaPlayer player = null;

        public bool canRecord { get { return true; } }

        public bool isRecording { get; private set; }

        public bool isPlaying { get; private set; }

        public string lastError { get; private set; }

        public Action onPlaybackStarted { get; set; }

        public Action onPlaybackStopped { get; set; }

        public Action onRecordingStarted { get; set; }

        public Action onRecordingStopped { get; set; }

        public AudioManager()
        {
            recorder = new MediaRecorder();

            player = new MediaPlayer();
            // The player reports completion here, so a file that plays to its end goes through the
            // same Stop and Reset path as a manual stop.
            player.Completion += (sender, e) =>
            {
                StopPlaying();
            };
        }

        public bool StartRecording(string fileName)
        {
            try
            {
                // MediaRecorder requires this order: source before output format, format before
                // encoder, and output file before Prepare. Reordering these calls makes them
                // throw, and the catch below then reports false.
                recorder.SetAudioSource(AudioSource.Mic);
                recorder.SetOutputFormat(OutputFormat.Mpeg4);
                recorder.SetAudioEncoder(AudioEncoder.Aac);
                // The recording is 44100 Hz mono at 131072 bit/s, which is 128 × 1024.
                recorder.SetAudioSamplingRate(44100);
                recorder.SetAudioChannels(1);
                recorder.SetAudioEncodingBitRate(131072);
                recorder.SetOutputFile(Path.Combine(Storage.Path, fileName));

                recorder.Prepare();
                recorder.Start();

                isRecording = true;

                if (onRecordingStarted != null)
                    onRecordingStarted();

                return true;
            }
            catch (Exception ex)
            {
                // Failures to start or stop recording and to start playing store a message in
                // lastError; Reset returns the recorder to its idle state so a later
                // StartRecording can set it up again.
                recorder.Reset();
                lastError = ex.Message;
            }
            return false;
        }

        public bool StopRecording()
        {
            try
            {
                // Reset after Stop returns the recorder to idle, which is the only state where the
                // setters in StartRecording are accepted.
                recorder.Stop();
                recorder.Reset();

                isRecording = false;

                if (onRecordingStopped != null)
                    onRecordingStopped();

                return true;
            }
            catch (Exception ex)
            {
                // A stop that fails, as it does right after a start, still leaves the recorder
                // reset and not recording.
                recorder.Reset();
                isRecording = false;
                lastError = ex.Message;
            }
            return false;
        }

        public bool StartPlaying(string fileName)
        {
            try
            {
                // SetDataSource is accepted only on an idle player, the state that Reset leaves
                // after a stop or a failed start.
                player.SetDataSource(Path.Combine(Storage.Path, fileName));
                player.Prepare();
                player.Start();

                isPlaying = true;

                if (onPlaybackStarted != null)
                    onPlaybackStarted();

                return true;
            }
            catch (Exception ex)
            {
                // A file that cannot be played leaves the player reset for the next one.
                player.Reset();
                lastError = ex.Message;
            }

            return false;
        }

        public bool StopPlaying()
        {
            try
            {
                // A failure here is swallowed. It returns false, leaves isPlaying and lastError
                // unchanged and raises no callback.
                player.Stop();
                player.Reset();

                isPlaying = false;

                if (onPlaybackStopped != null)
                    onPlaybackStopped();

                return true;
            }
            catch (Exception)
            {

            }
            return false;
        }
    }
}
