/*
 * Contract for a platform audio service that records to and plays from named files, exposing its
 * current state, its last error, and callbacks for start and stop events.
 */
using System;

namespace CaldaNo.Helpers
{
	public interface IAudioManager
	{
		bool canRecord { get; }
		bool isRecording { get; }
		bool isPlaying { get; }
		string lastError { get; }

		Action onPlaybackStarted { get; set; }
		Action onPlaybackStopped { get; set; }
		Action onRecordingStarted { get; set; }
		Action onRecordingStopped { get; set; }

		bool StartRecording(string fileName);
		bool StopRecording();

		bool StartPlaying(string fileName);
		bool StopPlaying();
	}
}
