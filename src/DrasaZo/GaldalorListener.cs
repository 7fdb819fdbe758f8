using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;

namespace DrasaZo
{

    /// <summary>
    /// Keeps the 3D position of playing cues updated and recycles finished ones into a pool.
    /// </summary>
    public class GaldalorListener
    {
        #region Data

        // Actual XNA listener
        public AudioListener listener;
        // Active 3D cues
        public List<Cue3D> activeCues = new List<Cue3D>();
        // Finished 3D cues waiting to be recycled as needed.
        public Stack<Cue3D> cuePool = new Stack<Cue3D>();

        // Reused emitter that each cue's emitter values are copied into.
        public AudioEmitter tempEmitter = new AudioEmitter();

        #endregion

        #region Init

        /// <summary>
        /// Constructs the GaldalorListener.
        /// </summary>
        /// <param name="listener">A reference to the listener that we 
        /// will spatially monitor</param>
        public GaldalorListener(AudioListener listener)
        {
            this.listener = listener;
        }

        #endregion

        #region Update

        public void Update()
        {
            #region Update Active Cues
            //
            // Any active cues need will updated for their 3D components
            // and moved onto the next frame.
            //

            int iCue = 0;
            // The index advances only when nothing is removed, since RemoveAt shifts the next cue
            // down into the current slot.
            while (iCue < activeCues.Count)
            {
                Cue3D cue3D = activeCues[iCue];
                if (cue3D.Cue.IsStopped)
                {
                    // The 3D cue is done!  Move the cue instance to the pool
                    cue3D.Cue.Dispose();

                    // Queue for recycling
                    cuePool.Push(cue3D);
                    // Remove from active
                    activeCues.RemoveAt(iCue);
                }
                else
                {
                    // The cue is still playing, move it on
                    Apply3D(cue3D);
                    iCue++;
                }


            }

            #endregion
        }

        #endregion

        #region 3D Manipulation

        /// <summary>
        /// All 3D Cue instances are applied with this method
        /// </summary>
        /// <param name="cue3D"></param>
        public void Apply3D(Cue3D cue3D)
        {
            // The emitter's current values are copied into one shared AudioEmitter, so no new
            // emitter is allocated per cue each frame.
            tempEmitter.Position = cue3D.Emitter.Position;
            tempEmitter.Forward = cue3D.Emitter.Forward;
            tempEmitter.Up = cue3D.Emitter.Up;
            tempEmitter.Velocity = cue3D.Emitter.Velocity;

            try
            {
                cue3D.Cue.Apply3D(listener, tempEmitter);
            }
            catch (Exception)
            {
                // A cue that cannot be applied in 3D is stopped instead of crashing.
                if (cue3D.Cue.IsPlaying)
                {
                    cue3D.Cue.Stop(AudioStopOptions.Immediate);
                }
            }
        }

        #endregion
    }
}
