/*
 * Offers eight playback speeds with their labels and tells, for each one, whether it is the active
 * player's current speed.
 */
using Brarito.Shared;
using System.Collections.Generic;

namespace Brarito.VideoPlayerLibrary
{
    public class VideoSpeed
    {
        public float SpeedValue { get; }
        public string SpeedText { get; }
        /// <summary>
        /// Read when the speed list is shown, so it always follows the active player.
        /// </summary>
        public bool IsSelected => PagePropertyManager.ActivePlayer?.Speed == SpeedValue;

        public VideoSpeed(float speedValue, string speedText)
        {
            SpeedValue = speedValue;
            SpeedText = speedText;
        }
    }

    public static class VideoSpeedList
    {
        /// <summary>
        /// IsSelected compares floats exactly, so a speed is marked only when the player's Speed
        /// equals one of these values; a new player's Speed of 1 marks Normal, and with no active
        /// player nothing is marked.
        /// </summary>
        public static List<VideoSpeed> CurrentSpeeds { get; } = new List<VideoSpeed>
        {
            new VideoSpeed(0.25f, "0,25x"),
            new VideoSpeed(0.5f, "0,5x"),
            new VideoSpeed(0.75f, "0,75x"),
            new VideoSpeed(1f, "Normal"),
            new VideoSpeed(1.25f, "1,25x"),
            new VideoSpeed(1.5f, "1,5x"),
            new VideoSpeed(1.75f, "1,75x"),
            new VideoSpeed(2f, "2x")
        };
    }
}
