/*
 * Records rendered frames into a shared texture buffer and replays a span of them over the screen
 * as a looping stutter, timed on the beat. AddStutter checks its arguments, then schedules
 * start-recording, end-recording and start-playback callbacks on beats. These callbacks fill frame
 * indices into a PlaybackInfo that the recording and playback managers share. On each rendered
 * image the DSP-time regression is updated first. Then the recorder captures the frame if a
 * recording is open, and the player either passes the image through or draws the chosen recorded
 * frame. Frames keep ever-increasing indices, and a frame marked as a stutter's start keeps it and
 * every later frame from being recycled.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using UnityEngine;
using static System.Math;

public sealed class scrStutter : RDBase
{
    /// <summary>
    /// Shared by both managers: the recorder appends to it and the player reads from it by frame
    /// index.
    /// </summary>
    private RenderTextureBuffer recordedFrames { get; set; }
    private RecordingManager recordingManager { get; set; }
    private PlaybackManager playbackManager { get; set; }

    #region Unity Event Functions

    /// <summary>
    /// Creates the buffer first so that both managers hold the same instance.
    /// </summary>
    private void Awake()
    {
        recordedFrames = new RenderTextureBuffer();
        recordingManager = new RecordingManager(recordedFrames);
        playbackManager = new PlaybackManager(recordedFrames);
    }

    /// <summary>
    /// Releases every texture, pooled ones included, when the component is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        recordedFrames.ReleaseAll();
    }

    /// <summary>
    /// Order matters here. The regression is updated before playback reads the smoothed time, and
    /// recording runs before playback so that a frame captured on this render can already be shown
    /// by a stutter that is still recording.
    /// </summary>
    private void OnRenderImage(RenderTexture source, RenderTexture dest)
    {
        AudioDspManager.UpdateRegression();
        source.filterMode = FilterMode.Point;

        recordingManager.OnRenderImage(source);
        playbackManager.OnRenderImage(source, dest);
    }

    #endregion

    /// <summary>
    /// numOfLoops is how many times the span plays, stutterTrain turns on the stacked copies, and
    /// playbackSpeed divides the loop duration, with negative values playing backward. For example,
    /// sourceBeat 4, length 2 and playBeat 5 end the span on beat 6, after playback begins, so the
    /// parallel branch is taken.
    /// </summary>
    public void AddStutter(
        float playBeat, float sourceBeat, float length, int numOfLoops = 1, bool stutterTrain = false, int playbackSpeed = 1)
    {
        if (playBeat < sourceBeat)
        {
            throw new ArgumentOutOfRangeException(nameof(playBeat),
                $"{nameof(playBeat)}={playBeat} < {nameof(sourceBeat)}={sourceBeat}: "
              + $"Playback cannot start before recording starts.");
        }

        if (playbackSpeed == 0)
        {
            throw new ArgumentOutOfRangeException(nameof(playbackSpeed), $"{nameof(playbackSpeed)} cannot be zero.");
        }

        // A custom speed needs the whole span recorded first. With speed 1, playback may overlap
        // recording, because it then shows frames as they arrive.
        if (playbackSpeed != 1 && sourceBeat + length > playBeat)
        {
            throw new ArgumentOutOfRangeException(nameof(playbackSpeed),
                $"{nameof(playbackSpeed)} is set, but {nameof(sourceBeat)}={sourceBeat} + "
              + $"{nameof(length)}={length} > {nameof(playBeat)}={playBeat}: "
              + $"Playback cannot start before recording finishes with a custom playback speed, because "
              + $"you may be playing in reverse, or it could cause the first loop of playback to finish before "
              + $"we're done recording.");
        }

        if (length == 0)
        {
            throw new ArgumentOutOfRangeException(nameof(length), $"{nameof(length)} cannot equal zero.");
        }

        var endStutterBeat = sourceBeat + length;
        // Loop length in seconds is the conductor time between the first and the last beat of the
        // span.
        var secondsPerLoop = conductor.BeatToTime(endStutterBeat) - conductor.BeatToTime(sourceBeat);
        var playbackInfo = new PlaybackInfo(secondsPerLoop, numOfLoops, stutterTrain, playbackSpeed);

        // The span ends after playback starts, so playback begins during recording.
        // firstLoopCurrentFrame is seeded with the start frame so the player can step through
        // frames as they are captured until endFrame is set.
        if (endStutterBeat > playBeat)
        {
            scrExecuteOnCertainBeat.Add(() =>
            {
                var startRecordingFrame = recordingManager.StartRecording();
                playbackInfo.startFrame = startRecordingFrame;
                playbackInfo.firstLoopCurrentFrame = startRecordingFrame;
            }, sourceBeat, "start recording parallel", disobeyBoss: false);

            scrExecuteOnCertainBeat.Add(() =>
            {
                playbackManager.StartPlayback(playbackInfo);
            }, playBeat, "start playback parallel", disobeyBoss: false);

            scrExecuteOnCertainBeat.Add(() =>
            {
                playbackInfo.endFrame = recordingManager.EndRecording();
            }, endStutterBeat, "end recording parallel", disobeyBoss: false);
        }
        else
        {
            // Here the span ends by playBeat, so the callbacks are added in beat order: start
            // recording, end recording, then playback.
            scrExecuteOnCertainBeat.Add(() =>
            {
                playbackInfo.startFrame = recordingManager.StartRecording();
            }, sourceBeat, "start recording", disobeyBoss: false);

            scrExecuteOnCertainBeat.Add(() =>
            {
                playbackInfo.endFrame = recordingManager.EndRecording();
            }, endStutterBeat, "end recording", disobeyBoss: false);

            scrExecuteOnCertainBeat.Add(() =>
            {
                playbackManager.StartPlayback(playbackInfo);
            }, playBeat, "playback", disobeyBoss: false);
        }
    }

    /// <summary>
    /// Ends the current stutter instantly, or does nothing if no stutter is playing.
    /// </summary>
    public void EndCurrentStutter()
    {
        playbackManager.EndCurrentStutter();
    }

    /// <summary>
    /// Ends the current stutter on the specified beat, or does nothing if no stutter is playing when this method is
    /// called.
    /// </summary>
    /// <param name="beat">The beat to end the stutter on.</param>
    public void EndStutterOnBeat(float beat)
    {
        scrExecuteOnCertainBeat.Add(EndCurrentStutter, beat);
    }

    public void ClearStutterCache()
    {
        // Moves frames recorded before the lowest frame still marked in use into the texture pool;
        // their textures stay allocated for reuse by later recordings.
        recordedFrames.ReleaseUnused();
    }

    #region AudioDspManager Class

    /// <summary>
    /// Fits a line from realtime since startup to audio DSP time over recent samples, so playback
    /// timing can read a DSP-based time between audio updates.
    /// </summary>
    private static class AudioDspManager
    {
        private const int MaxSamples = 16;

        /// <summary>
        /// Holds at most MaxSamples (16) pairs; the oldest is dropped when a seventeenth arrives.
        /// </summary>
        private static Queue<(double gameTime, double dspTime)> points { get; } = new();

        private static double intercept { get; set; } = 0;
        private static double slope { get; set; }

        private static double currentGameTime => Time.realtimeSinceStartupAsDouble;
        private static double currentDspTime => AudioSettings.dspTime;

        private static double previousSmoothedDspTime;

        /// <summary>
        /// A continuous version of <c>AudioSettings.dspTime</c>, estimated using linear regression, since
        /// <c>Time.timeSinceLevelLoad</c> increments on the game's "main thread", and <c>AudioSettings.dspTime</c>
        /// increments on its own "audio thread". The end result of this logic in tandem with linear regression has the
        /// same effect where it increments smoothly, but synced up with how RDLand expects <c>DSPTime</c> to progress
        /// throughout the game.
        /// </summary>
        public static double smoothedDspTime
        {
            get
            {
                // Evaluates the fitted line at the current realtime.
                var smoothDspTime = currentGameTime * slope + intercept;

                // The result never goes backward: a lower estimate, as can follow a refit, returns
                // the last value instead.
                if (smoothDspTime < previousSmoothedDspTime)
                {
                    return previousSmoothedDspTime;
                }

                // While paused, the value stays frozen at the last returned time, so the elapsed
                // time of a playing stutter stops advancing.
                if (scnGame.instance.paused)
                {
                    return previousSmoothedDspTime;
                }

                return (previousSmoothedDspTime = smoothDspTime);
            }
        }

        public static void UpdateRegression()
        {
            // Pausing discards all samples, so after resuming the fit restarts from fresh points
            // instead of spanning the pause.
            if (scnGame.instance.paused)
            {
                points.Clear();
                return;
            }

            // Skips a sample whose DSP time is already stored, so repeated readings between audio
            // updates do not pile up at one y value.
            if (points.Any(point => point.dspTime == currentDspTime))
            {
                return;
            }

            points.Enqueue((currentGameTime, currentDspTime));

            if (points.Count > MaxSamples)
            {
                points.Dequeue();
            }

            // One sample gives no slope to fit, so the line stays flat at that DSP time until a
            // second distinct sample arrives.
            if (points.Count == 1)
            {
                slope = 0;
                intercept = points.Single().dspTime;
                return;
            }

            // This is ordinary least squares: the slope is the covariance of game and DSP time
            // over the variance of game time. For (0, 10) and (1, 11) the means are 0.5 and 10.5
            // and both sums are 0.5, so the slope is 1 and the intercept 10.
            var xMean = points.Select(point => point.gameTime).Average();
            var yMean = points.Select(point => point.dspTime).Average();

            var numerator = points.Select(
                point => (point.gameTime - xMean) * (point.dspTime - yMean)).Sum();

            var denominator = points.Select(
                point => (point.gameTime - xMean) * (point.gameTime - xMean)).Sum();

            slope = numerator / denominator;
            intercept = yMean - slope * xMean;
        }
    }

    #endregion

    #region PlaybackInfo Class

    /// <summary>
    /// Holds the shared state of one stutter. The frame fields are filled in by the scheduled
    /// callbacks and by the player, while the loop settings are fixed at construction.
    /// </summary>
    private record PlaybackInfo
    {
        #region Constructors

        public PlaybackInfo(float secondsPerLoop, int totalStutters, bool enableStutterStack, int playbackSpeed)
        {
            this.secondsPerLoop = secondsPerLoop;
            this.totalStutters = totalStutters;
            this.enableStutterStack = enableStutterStack;
            this.playbackSpeed = playbackSpeed;
        }

        #endregion

        /// <summary>
        /// These are absolute buffer indices, null until the matching beat callback runs; endFrame
        /// is the last recorded frame, inclusive.
        /// </summary>
        public int? startFrame { get; set; }
        public int? endFrame { get; set; }
        /// <summary>
        /// Used only while endFrame is null: it is the frame shown on the current render while the
        /// stutter is still recording.
        /// </summary>
        public int? firstLoopCurrentFrame { get; set; }
        /// <summary>
        /// Smoothed DSP time when playback began; all loop timing is measured from it.
        /// </summary>
        public double startTime { get; set; }
        public float secondsPerLoop { get; }
        public int totalStutters { get; }
        public bool enableStutterStack { get; }
        public int playbackSpeed { get; }

        public void Deconstruct(out float secondsPerLoop, out int totalStutters, out bool enableStutterStack,
            out int playbackSpeed)
        {
            secondsPerLoop = this.secondsPerLoop;
            totalStutters = this.totalStutters;
            enableStutterStack = this.enableStutterStack;
            playbackSpeed = this.playbackSpeed;
        }
    }

    #endregion

    #region PlaybackManager Class

    /// <summary>
    /// Plays at most one stutter at a time; starting a new one ends the current one first.
    /// </summary>
    private class PlaybackManager
    {
        private RenderTextureBuffer recordedFrames { get; }

        [MaybeNull]
        private PlaybackInfo playbackInfo { get; set; }

        public PlaybackManager(RenderTextureBuffer renderTextureBuffer)
        {
            recordedFrames = renderTextureBuffer;
        }

        #region Public Methods

        public void OnRenderImage(Texture source, RenderTexture dest)
        {
            if (playbackInfo == null)
            {
                Graphics.Blit(source, dest);
                return;
            }

            // For example, secondsPerLoop 0.5 at speed 2 gives 0.25 seconds per loop, and 0.6
            // seconds elapsed truncates to 2 loops completed.
            var elapsedSeconds = AudioDspManager.smoothedDspTime - playbackInfo.startTime;
            var secondsPerLoop = playbackInfo.secondsPerLoop / Abs(playbackInfo.playbackSpeed);
            var loopsCompleted = (int) (elapsedSeconds / secondsPerLoop);

            // Once the requested loops are done, the stutter ends and this render shows the live
            // image.
            if (loopsCompleted >= playbackInfo.totalStutters)
            {
                EndCurrentStutter();
                Graphics.Blit(source, dest);
                return;
            }

            // endFrame is still unset, so recording is ongoing. Frames are shown in capture order,
            // one per render, whatever the elapsed time.
            if (playbackInfo.endFrame is null)
            {
                Graphics.Blit(recordedFrames[playbackInfo.firstLoopCurrentFrame!.Value], dest);

                playbackInfo.firstLoopCurrentFrame =
                    playbackInfo.firstLoopCurrentFrame is null ? null : playbackInfo.firstLoopCurrentFrame + 1;
            }
            else
            {
                var startFrame = playbackInfo.startFrame!.Value;
                var endFrame = playbackInfo.endFrame!.Value;

                // Picks the frame by its position within the current loop. With startFrame 10 and
                // endFrame 19 there are 10 frames, and a 0.5-second loop gives 0.05 seconds each.
                // At 0.12 seconds in, the offset is 2: frame 12 going forward, or frame 17 when
                // the speed is negative.
                var postLoopElapsed = elapsedSeconds % secondsPerLoop;
                var secondsPerFrame = secondsPerLoop / (Abs(startFrame - endFrame) + 1);
                var nearestFrameIndex = playbackInfo.playbackSpeed > 0
                    ? startFrame + (int) (postLoopElapsed / secondsPerFrame)
                    : endFrame - (int) (postLoopElapsed / secondsPerFrame);

                Graphics.Blit(recordedFrames[nearestFrameIndex], dest);
            }

            // Stacks the stutters at the bottom of the screen.
            if (playbackInfo.enableStutterStack)
            {
                // Draws the live source loopsCompleted squared times, each copy a sixth of the
                // screen height higher, with a negative rect height; after two loops that makes
                // four copies.
                for (var i = 0; i < loopsCompleted * loopsCompleted; i++)
                {
                    Graphics.DrawTexture(
                        new Rect(0, RDBase.Vfx.RDHeight - (RDBase.Vfx.RDHeight / 6 * (i + 1)),
                            RDBase.Vfx.RDWidth, -RDBase.Vfx.RDHeight),
                        source
                    );
                }
            }
        }

        /// <summary>
        /// Ends the previous stutter, which releases its start-frame mark, then stamps the start
        /// time so that elapsed time counts from now.
        /// </summary>
        public void StartPlayback(PlaybackInfo newStutterInfo)
        {
            EndCurrentStutter();
            newStutterInfo.startTime = AudioDspManager.smoothedDspTime;
            playbackInfo = newStutterInfo;
        }

        public void EndCurrentStutter()
        {
            if (playbackInfo == null)
            {
                return;
            }

            // Drops this stutter's hold on its start frame so that ClearStutterCache can later
            // recycle frames from that point on.
            recordedFrames.MarkFrameUnused(playbackInfo.startFrame!.Value);
            playbackInfo = null;
        }

        #endregion
    }

    #endregion

    #region RecordingManager Class

    /// <summary>
    /// Counts open recordings. While any is open, each rendered image is copied into a new buffer
    /// texture, so overlapping stutters share the same frames.
    /// </summary>
    private class RecordingManager
    {
        private readonly RenderTextureBuffer recordedFrames;
        private int recordingStutterCount { get; set; } = 0;
        /// <summary>
        /// Ends requested since the last capture; they are applied after the next capture.
        /// </summary>
        private int numberOfStuttersToStopRecording { get; set; } = 0;

        /// <summary>
        /// Index the next captured frame will receive.
        /// </summary>
        private int currentRecordingFrame => recordedFrames.Count;

        public RecordingManager(RenderTextureBuffer renderTextureBuffer)
        {
            recordedFrames = renderTextureBuffer;
        }

        #region Public Methods

        public void OnRenderImage(Texture source)
        {
            if (recordingStutterCount == 0)
            {
                return;
            }

            Graphics.Blit(source, recordedFrames.EnqueueNewRenderTexture());
            // Ends take effect only after this frame is captured, so the index returned by
            // EndRecording is itself recorded. For example, starting at Count 5 and ending at
            // Count 8 records frames 5 through 8.
            recordingStutterCount -= numberOfStuttersToStopRecording;
            numberOfStuttersToStopRecording = 0;
        }

        public int StartRecording()
        {
            ++recordingStutterCount;
            // Marks the first frame of this recording as in use, which keeps it and every later
            // frame out of ReleaseUnused.
            recordedFrames.MarkFrameUsed(currentRecordingFrame);
            return currentRecordingFrame;
        }

        public int EndRecording()
        {
            ++numberOfStuttersToStopRecording;
            return currentRecordingFrame;
        }

        #endregion
    }

    #endregion

    #region RenderTextureBuffer Class

    /// <summary>
    /// Queue of recorded textures addressed by absolute frame index. apparentOffset counts frames
    /// removed from the front, so index i sits at queue position i minus apparentOffset, and
    /// indices never shift.
    /// </summary>
    private class RenderTextureBuffer
    {
        private Queue<RenderTexture> renderTextures { get; } = new();
        /// <summary>
        /// Pool of textures taken off the front, which EnqueueNewRenderTexture hands out again.
        /// </summary>
        private ConcurrentBag<RenderTexture> unusedRenderTextures { get; } = new();
        /// <summary>
        /// Reference counts keyed by a stutter's start frame; a frame appears here only while its
        /// count is above zero.
        /// </summary>
        private Dictionary<int, int> framesInUse { get; } = new();
        private int apparentOffset { get; set; } = 0;

        /// <summary>
        /// Absolute index of the next frame to be added.
        /// </summary>
        public int Count => renderTextures.Count + apparentOffset;

        #region Indexers

        public RenderTexture this[int index]
        {
            get
            {
                if (index < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(index),
                        $"{nameof(index)}={index} cannot be less than zero.");
                }

                if (index < apparentOffset)
                {
                    throw new ArgumentOutOfRangeException(nameof(index),
                        $"{nameof(index)}={index} is less than offset {apparentOffset}. "
                      + $"The frame you are trying to access has already been garbage collected and reused.");
                }

                // ElementAt walks the queue from its front to reach this position.
                return renderTextures.ElementAt(index - apparentOffset);
            }
        }

        #endregion

        #region Public Methods

        public override string ToString()
        {
            return "RenderTextureBuffer("
                 + $"renderTextures.Count = {renderTextures.Count}, "
                 + $"unusedRenderTextures.Count = {unusedRenderTextures.Count}, "
                 + $"framesInUse = {{ {string.Join(", ", framesInUse)} }}, "
                 + $"{nameof(apparentOffset)} = {apparentOffset})";
        }

        /// <summary>
        /// Adds a new, unused <c>RenderTexture</c> to the end of the queue and returns it.
        /// </summary>
        public RenderTexture EnqueueNewRenderTexture()
        {
            RenderTexture renderTexture;

            // Reuses a pooled texture when one exists; otherwise allocates one at twice the RD
            // width and height, ARGB32, with point filtering.
            if (!unusedRenderTextures.TryTake(out var fromUnused))
            {
                renderTexture = new RenderTexture(RDBase.Vfx.RDWidthInt * 2, RDBase.Vfx.RDHeightInt * 2, 0,
                    RenderTextureFormat.ARGB32);
                renderTexture.filterMode = FilterMode.Point;
            }
            else
            {
                renderTexture = fromUnused;
            }

            renderTextures.Enqueue(renderTexture);

            return renderTexture;
        }

        public void MarkFrameUsed(int frameIndex)
        {
            // TryAdd leaves an existing count alone, so two stutters starting on the same frame
            // count it twice.
            framesInUse.TryAdd(frameIndex, 0);
            framesInUse[frameIndex]++;
        }

        public void MarkFrameUnused(int frameIndex)
        {
            // Throws for a frame that was never marked or whose count is already used up.
            if (!framesInUse.ContainsKey(frameIndex) || framesInUse[frameIndex] <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(frameIndex),
                    $"{frameIndex} is not currently marked as used.");
            }

            framesInUse[frameIndex]--;

            if (framesInUse[frameIndex] == 0)
            {
                framesInUse.Remove(frameIndex);
            }
        }

        public void ReleaseAll()
        {
            // Each dequeue also raises the offset, so Count and existing indices stay unchanged
            // after the release.
            while (renderTextures.Count > 0)
            {
                renderTextures.Dequeue().Release();
                apparentOffset++;
            }

            while (unusedRenderTextures.TryTake(out var texture))
            {
                texture.Release();
            }
        }

        /// <summary>
        /// Adds all unused frames to the unused buffer.
        /// </summary>
        public void ReleaseUnused()
        {
            // With no frames in use, everything recorded so far counts as unused. For example,
            // offset 10, 20 queued textures and frame 15 in use give 5 unused frames; those move
            // to the pool and the offset becomes 15.
            var lowestUsedFrame = framesInUse.Count == 0 ? Count : framesInUse.Keys.Min();
            var unusedCount = lowestUsedFrame - apparentOffset;

            if (unusedCount == 0)
            {
                return;
            }

            for (var i = 0; i < unusedCount; i++)
            {
                unusedRenderTextures.Add(renderTextures.Dequeue());
            }

            apparentOffset += unusedCount;
        }

        #endregion
    }

    #endregion
}
