/*
 * Wraps the platform audio service obtained through DependencyService and exposes its recording
 * and playback state as bindable flags, along with four commands. The flags read straight from the
 * service, so each command calls the service and then raises change notifications for the pair of
 * flags it affects. Recording always writes to temp.m4a, and playing with no voucher plays that
 * same file back. Playing a voucher sets its isPlaying flag, and the service's stop callback
 * routes the natural end of playback through StopPlaying.
 */
using System;
using System.IO;
using Xamarin.Forms;
using CaldaNo.Models.Projects;
using CaldaNo.Helpers;
using CaldaNo.Models;

namespace CaldaNo.ViewModels
{
    public class AudioViewModel : LoadingViewModel
    {
        private string _status = "Not recording";

        IAudioManager audioManager { get; set; }

        /// <summary>
        /// Whole seconds elapsed in the current recording; it is reset to 0 on each start and
        /// advanced by the timer.
        /// </summary>
        int seconds { get; set; }

        public bool canRecord
        {
            get
            {
                return audioManager.canRecord;
            }
        }

        public bool isRecording
        {
            get
            {
                return audioManager.isRecording;
            }
        }

        public bool isNotRecording
        {
            get
            {
                return !audioManager.isRecording;
            }
        }
        public bool isPlaying
        {
            get
            {
                return audioManager.isPlaying;
            }
        }

        public bool isNotPlaying
        {
            get
            {
                return !audioManager.isPlaying;
            }
        }

        public string status
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
                OnPropertyChanged("status");
            }
        }

        public SimpleCommand StartRecording { get; private set; }
        public SimpleCommand StopRecording { get; private set; }
        public SimpleCommand StartPlaying { get; private set; }
        public SimpleCommand StopPlaying { get; private set; }

        public AudioViewModel()
        {
            audioManager = DependencyService.Get<IAudioManager>();

            StartRecording = new SimpleCommand(() =>
            {
                // Ignores a second start while a recording is running, which also keeps a second
                // timer from starting.
                if (isRecording) return;

                if (audioManager.StartRecording("temp.m4a"))
                {
                    OnPropertyChanged("isRecording");
                    OnPropertyChanged("isNotRecording");

                    seconds = 0;
                    status = "Recording 0s";

                    // The timer fires every second and keeps running only while its callback
                    // returns true, so it ends on the first tick after recording stops. After
                    // three ticks the status reads "Recording: 3s".
                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        seconds += 1;
                        status = isRecording ? "Recording: " + seconds + "s" : "Not recording";

                        return isRecording;
                    });
                }
                else
                {
                    // On failure the service's error text replaces the status.
                    status = audioManager.lastError;
                }
            });

            StopRecording = new SimpleCommand(() =>
            {
                if(!isRecording) return;

                audioManager.StopRecording();
                
                OnPropertyChanged("isRecording");
                OnPropertyChanged("isNotRecording");
            });

            StartPlaying = new SimpleCommand<Voucher>((v) =>
            {
                if (isPlaying) return;

                string filename = "temp.m4a";

                if (v != null)
                {
                    // Only the file-name part of the voucher's path is passed to the service.
                    filename = Path.GetFileName(v.path);
                    v.isPlaying = true;
                }
                
                // Set before playback starts so that when playback ends on its own, StopPlaying
                // runs with the same voucher. Each start replaces the previous callback.
                audioManager.onPlaybackStopped = () =>
                {
                    StopPlaying.Execute(v);
                };

                audioManager.StartPlaying(filename);
                
                OnPropertyChanged("isPlaying");
                OnPropertyChanged("isNotPlaying");
            });

            StopPlaying = new SimpleCommand<Voucher>((v) =>
            {
                // The service is stopped only if it is still playing, but the voucher flag and the
                // notifications are reset either way, which covers the call made from the
                // playback-stopped callback.
                if (isPlaying)
                {
                    audioManager.StopPlaying();
                }

                if (v != null)
                {
                    v.isPlaying = false;
                }

                OnPropertyChanged("isPlaying");
                OnPropertyChanged("isNotPlaying");
            });
        }
    }
}
