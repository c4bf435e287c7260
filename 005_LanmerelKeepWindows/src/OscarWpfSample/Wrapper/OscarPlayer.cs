/*
 * Drives one native player created from a context handle, covering live or recorded playback,
 * pause, resume, speed and the play position. Each of these throws ApiException on a non-zero
 * native code. Started follows the last start, resume or pause. Streams are added or removed
 * through VideoStream, which receives the player handle. Times passed to native code are
 * milliseconds since 1970 UTC multiplied by 1000.
 */
using OscarWpfSample.Model;
using System;

namespace OscarWpfSample.Wrapper
{
    public class OscarPlayer : DisposableBase
    {
        private readonly uint oscarPlayerHandle;

        /// <summary>
        /// The base that OscarTime and GetCurrentPosition count from.
        /// </summary>
        private DateTime Epoch { get; } = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);


        internal OscarPlayer(uint oscarContextHandle)
        {
            // A failure throws from the constructor, so no player object is returned.
            int result = ApiWrapper.oscarCreatePlayer(oscarContextHandle, ref oscarPlayerHandle);
            if (result != 0)
                throw new ApiException(result, "ApiWrapper.oscarCreatePlayer Failed");            

            Started = false;
        }

        public bool Started { get; set; }

        protected override void OnDisposeManagedResources()
        {
            // Disposing throws ApiException when the native destroy fails.
            int result = ApiWrapper.oscarDestroyPlayer(oscarPlayerHandle);
            if (result != 0)
                throw new ApiException(result, "ApiWrapper.oscarDestroyPlayer Failed");            
        }

        public void StartLive()
        {
            int result = ApiWrapper.oscarStartLive(oscarPlayerHandle);
            if (result != 0)
            {             
                Started = false;
                throw new ApiException(result, "ApiWrapper.oscarStartLive Failed");
            }
            Started = true;
        }

        public void StartRecorded(DateTime startTime)
        {            
            // The start time is converted to UTC first, so a local time and its UTC form start at
            // the same point.
            int result = ApiWrapper.oscarStartRecorded(oscarPlayerHandle, OscarTime(startTime.ToUniversalTime()));
            if (result != 0)
            {          
                Started = false;
                throw new ApiException(result, "ApiWrapper.oscarStartRecorded failed");
            }
            Started = true;
        }

        public void AddStream(VideoStream videoStream)
        {
            videoStream.AddStream(oscarPlayerHandle);
        }

        public void RemoveStream(VideoStream videoStream)
        {
            // A null stream is ignored here, whereas AddStream needs a stream.
            videoStream?.RemoveStream(oscarPlayerHandle);
        }

        public void Resume()
        {
            int result = ApiWrapper.oscarResume(oscarPlayerHandle);
            if (result != 0)
            {
                Started = false;
                throw new ApiException(result, "ApiWrapper.oscarStartLive Failed");
            }
            Started = true;
        }

        public void Pause()
        {
            int result = ApiWrapper.oscarPause(oscarPlayerHandle);
            if (result != 0)
            {
                Started = false;
                throw new ApiException(result, "ApiWrapper.oscarPause Failed");
            }
            // Started is false after Pause whether or not the call fails.
            Started = false;
        }

        public double CurrentSpeed()
        {
            double speed = 0.0;
            int result = ApiWrapper.oscarGetSpeed(oscarPlayerHandle, ref speed);
            if (result != 0)
            {
                throw new ApiException(result, "ApiWrapper.oscarGetSpeed Failed");
            }
            return speed;
        }

        public void SetSpeed(double speed)
        {
            int result = ApiWrapper.oscarSetSpeed(oscarPlayerHandle, speed);
            if (result != 0)
            {
                throw new ApiException(result, "ApiWrapper.oscarSetSpeed Failed");
            }
        }

        public DateTime GetCurrentPosition()
        {
            ulong playbackTime = 0;
            int result = ApiWrapper.oscarGetPlaybackTime(oscarPlayerHandle, ref playbackTime);
            if (result != 0)
            {
                throw new ApiException(result, "ApiWrapper.oscarSetSpeed Failed");
            }

            // Dividing by 1000 gives milliseconds: a native value of 1,500,000 gives 1.5 seconds
            // after 1970 UTC.
            return Epoch.AddMilliseconds(playbackTime / 1000.0);
        }

        ulong OscarTime(DateTime dateTime)
        {                        
            // The cast applies to TotalMilliseconds before the multiply, so fractions of a
            // millisecond are dropped first: 1500.7 ms becomes 1500 and then 1,500,000.
            return (ulong) (dateTime.Subtract(Epoch)).TotalMilliseconds*1000;
        }

    }
}
