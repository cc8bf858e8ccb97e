/*
 * Moves a color, float, 2D vector or 3D vector toward a target over time and reports when the move
 * stops. AnimParam holds the running flag, two callback slots and a parent id that Done passes to
 * the callbacks. Each subclass keeps a current value, a step, a destination and a remaining time.
 * Every setter stores its value and calls MaybeKickoffAnim, which starts the animation when a
 * nonzero time is set and, in destination mode, derives the step from the gap and the time.
 * Callers then call Update each frame until IsUpdating returns false; the 2D version steps once
 * per call, while the others scale by elapsed seconds.
 */
using System;
using Microsoft.Xna.Framework;

namespace EvmeRo
{
    public class AnimParam
    {
        /// <summary>
        /// True while Update should advance the value; the setters, SetActive and MaybeKickoffAnim
        /// set it, and the finishing paths in Update clear it before calling Done.
        /// </summary>
        protected bool m_updating;
        protected ScreenAnimCallback m_done_cb;
        protected TextAnimCallback m_text_done_cb;
        /// <summary>
        /// Identifier handed to both callbacks by Done, so a listener can tell which animation
        /// finished; it stays null until SetParent is called.
        /// </summary>
        protected string m_parent;

        virtual public void Update(GameTime time)
        {
        }
        virtual public bool IsUpdating()
        {
            return m_updating;
        }
        public void SetDoneCallback(ScreenAnimCallback callback)
        {
            m_done_cb = callback;
        }
        public void SetTextCallback(TextAnimCallback callback)
        {
            m_text_done_cb = callback;
        }
        public void SetParent(string parent)
        {
            m_parent = parent;
        }
        /// <summary>
        /// Invokes whichever callbacks are set, each with m_parent; when both are set, the screen
        /// callback runs before the text callback, and with neither set nothing happens.
        /// </summary>
        protected void Done()
        {
            if (m_done_cb == null && m_text_done_cb == null)
            {
                return;
            }
            else if (m_done_cb == null)
            {
                m_text_done_cb(m_parent);
                return;
            }
            else if (m_text_done_cb == null)
            {
                m_done_cb(m_parent);
                return;
            }
            m_done_cb(m_parent);
            m_text_done_cb(m_parent);
        }
        /// <summary>
        /// No-op target that the subclasses' Init installs as the screen callback, so Done has
        /// something to call until SetDoneCallback replaces it.
        /// </summary>
        protected void DefaultAnimCallback(string id)
        {
        }
        /// <summary>
        /// Starts stopped with both callbacks null; each subclass's Init then installs the default
        /// screen callback over this null.
        /// </summary>
        public AnimParam()
        {
            m_updating = false;
            m_done_cb = null;
            m_text_done_cb = null;
        }
    }

    /// <summary>
    /// Animates a color held as a Vector4 of 0-to-1 channels, converting from and to Color only at
    /// the setters and getters; steps are in channel units per second.
    /// </summary>
    public class ColorAnimParam : AnimParam
    {
        //interpolatable
        private Vector4 m_curr;
        /// <summary>
        /// Value forced in when the timer runs out; constructors that take no destination set it to
        /// all-zero channels.
        /// </summary>
        private Vector4 m_dest;
        /// <summary>
        /// Per-second change, multiplied by the frame's elapsed seconds in Update.
        /// </summary>
        private Vector4 m_inc;
        /// <summary>
        /// Seconds left; zero means no timer, so the value keeps moving by m_inc until stopped or
        /// the step is zero.
        /// </summary>
        private float m_time;

        private float m_ease;
        /// <summary>
        /// When true, MaybeKickoffAnim derives m_inc from m_dest and m_time; when false, the
        /// caller's m_inc is used as given.
        /// </summary>
        private bool m_use_dest;
        private TimeSpan m_internal_time;

        public Color Get()
        {
            return new Color(m_curr);
        }
        public Color GetDest()
        {
            return new Color(m_dest);
        }
        public float GetTimeLeft()
        {
            return m_time;
        }
        public override void Update(GameTime time)
        {
            if (m_updating)
            {
                // Example: with m_inc.W = 2 and a 1/60 s frame, alpha rises by about 0.033.
                m_curr += m_inc * Convert.ToSingle(time.ElapsedGameTime.TotalSeconds);
                // A zero step means nothing moves, so the animation stops at once and Done runs.
                if (m_inc.X == 0 && m_inc.Y == 0 && m_inc.Z == 0 && m_inc.W == 0)
                {
                    m_updating = false;
                    Done();
                }
                // When the timer runs out, the value is set to m_dest, which also removes float
                // drift left from summing many small steps; this happens in either mode, so the
                // value ends at whatever m_dest holds.
                if (m_time > 0)
                {
                    m_time -= Convert.ToSingle(time.ElapsedGameTime.TotalSeconds);
                    if (m_time <= 0)
                    {
                        m_curr = m_dest;
                        m_updating = false;
                        Done();
                    }
                }
            }
        }
        /// <summary>
        /// Starts the animation only from a stopped state, so changing a setting during a run does
        /// not recompute the step.
        /// </summary>
        private void MaybeKickoffAnim()
        {
            if (m_updating)
            {
                return;
            }
            else if (!m_use_dest)
            {
                // A zero time leaves the animation stopped even with a nonzero step;
                // SetActive(true) is then the way to run it.
                if (m_time != 0)
                {
                    m_updating = true;
                }
            }
            else
            {
                // Example: alpha from 0 to 1 over 0.5 s gives m_inc.W = 2 per second. Equal values
                // or a zero time leave it stopped, and the zero check also keeps the division
                // safe.
                if (m_time != 0 && m_curr != m_dest)
                {
                    m_inc.X = (m_dest.X - m_curr.X) / m_time;
                    m_inc.Y = (m_dest.Y - m_curr.Y) / m_time;
                    m_inc.Z = (m_dest.Z - m_curr.Z) / m_time;
                    m_inc.W = (m_dest.W - m_curr.W) / m_time;
                    m_updating = true;
                }
            }
        }
        public void SetCurr(Color curr)
        {
            m_curr = curr.ToVector4();
            MaybeKickoffAnim();
        }
        public void SetDest(Color dest)
        {
            m_dest = dest.ToVector4();
            MaybeKickoffAnim();
        }
        public void SetInc(Vector4 inc)
        {
            m_inc = inc;
            MaybeKickoffAnim();
        }
        public void SetTime(float time)
        {
            m_time = time;
            MaybeKickoffAnim();
        }
        public void SetEase(float ease)
        {
            m_ease = ease;
            MaybeKickoffAnim();
        }
        /// <summary>
        /// Sets the running flag directly without deriving a step, which is how a time-less
        /// animation is started, since MaybeKickoffAnim will not start it.
        /// </summary>
        public void SetActive(bool active)
        {
            m_updating = active;
        }
        /// <summary>
        /// Shared by every constructor; note that time comes before dest here, unlike in the public
        /// constructors. It installs the default screen callback before kicking off.
        /// </summary>
        private void Init(Color start, Vector4 inc, float time, Color dest,
            float ease, bool use)
        {
            m_done_cb = new ScreenAnimCallback(DefaultAnimCallback);

            m_internal_time = new TimeSpan(0);

            m_curr = start.ToVector4();
            m_dest = dest.ToVector4();
            m_inc = inc;
            m_time = time;

            m_ease = ease;
            m_use_dest = use;

            MaybeKickoffAnim();
        }
        public ColorAnimParam(Color start, Vector4 inc, Color dest,
            float time, float ease)
        {
            Init(start, inc, time, dest, ease, true);
        }
        public ColorAnimParam(Color start, Vector4 inc, Color dest,
            float time)
        {
            Init(start, inc, time, dest, 0, true);
        }
        public ColorAnimParam(Color start, Vector4 inc, float time)
        {
            Init(start, inc, time, new Color(0, 0, 0, 0), 0, false);
        }
        /// <summary>
        /// With zero time this animation stays stopped until SetActive or SetTime starts it.
        /// </summary>
        public ColorAnimParam(Color start, Vector4 inc)
        {
            Init(start, inc, 0, new Color(0, 0, 0, 0), 0, false);
        }
        public ColorAnimParam(Color start)
        {
            Init(start, new Vector4(0, 0, 0, 0), 0, new Color(0, 0, 0, 0),
                0, false);
        }
        public ColorAnimParam()
        {
            Init(new Color(0, 0, 0, 0), new Vector4(0, 0, 0, 0), 0,
                new Color(0, 0, 0, 0), 0, false);
        }
    }

    /// <summary>
    /// Float counterpart of the color animation with the same per-second stepping, except that its
    /// kickoff is not gated on the running flag.
    /// </summary>
    public class FloatAnimParam : AnimParam
    {
        //interpolatable
        private float m_curr;
        private float m_dest;
        private float m_inc;
        private float m_time;

        private float m_ease;
        private bool m_use_dest;
        private TimeSpan m_internal_time;

        /// <summary>
        /// Replaces the current value without calling MaybeKickoffAnim, so a running animation
        /// keeps its old step and nothing is re-evaluated.
        /// </summary>
        public void OverrideCurr(float over)
        {
            m_curr = over;
        }
        public void OverrideDest(float dest)
        {
            m_dest = dest;
        }
        public float Get()
        {
            return m_curr;
        }
        public float GetDest()
        {
            return m_dest;
        }
        public float GetTimeLeft()
        {
            return m_time;
        }
        public override void Update(GameTime time)
        {
            if (m_updating)
            {
                m_curr += m_inc * Convert.ToSingle(time.ElapsedGameTime.TotalSeconds);
                // A zero step ends the animation immediately and reports done.
                if (m_inc == 0)
                {
                    m_updating = false;
                    Done();
                }
                if (m_time > 0)
                {
                    m_time -= Convert.ToSingle(time.ElapsedGameTime.TotalSeconds);
                    if (m_time <= 0)
                    {
                        // Timer expiry forces the destination value regardless of mode.
                        m_curr = m_dest;
                        m_updating = false;
                        Done();
                    }
                }
            }
        }
        /// <summary>
        /// Unlike the color version, this runs even while updating, so each setter in destination
        /// mode recomputes m_inc from the current value and the remaining time; e.g. SetDest(10)
        /// with curr 4 and 2 s left gives 3 per second.
        /// </summary>
        private void MaybeKickoffAnim()
        {
            if (!m_use_dest)
            {
                if (m_time != 0)
                {
                    m_updating = true;
                }
            }
            else
            {
                if (m_time != 0 && m_curr != m_dest)
                {
                    m_inc = (m_dest - m_curr) / m_time;
                    m_updating = true;
                }
            }
        }
        public void SetCurr(float curr)
        {
            m_curr = curr;
            MaybeKickoffAnim();
        }
        public void SetDest(float dest)
        {
            m_dest = dest;
            MaybeKickoffAnim();
        }
        public void SetInc(float inc)
        {
            m_inc = inc;
            MaybeKickoffAnim();
        }
        public void SetTime(float time)
        {
            m_time = time;
            MaybeKickoffAnim();
        }
        public void SetEase(float ease)
        {
            m_ease = ease;
            MaybeKickoffAnim();
        }
        /// <summary>
        /// Switches between a given step and a derived step and re-evaluates kickoff, so setting it
        /// to true with a pending gap and time recomputes m_inc.
        /// </summary>
        public void SetUseDest(bool use)
        {
            m_use_dest = use;
            MaybeKickoffAnim();
        }
        public void SetActive(bool active)
        {
            m_updating = active;
        }
        /// <summary>
        /// Same argument order as the color Init, with time before dest.
        /// </summary>
        private void Init(float start, float inc, float time, float dest,
            float ease, bool use)
        {
            m_done_cb = new ScreenAnimCallback(DefaultAnimCallback);

            m_internal_time = new TimeSpan(0);

            m_curr = start;
            m_dest = dest;
            m_inc = inc;
            m_time = time;

            m_ease = ease;
            m_use_dest = use;

            m_updating = false;
            
            MaybeKickoffAnim();
        }

        public FloatAnimParam(float start, float inc, float dest, float time, float ease)
        {
            Init(start, inc, time, dest, ease, true);
        }
        public FloatAnimParam(float start, float inc, float dest, float time)
        {
            Init(start, inc, time, dest, 0, true);
        }
        public FloatAnimParam(float start, float inc, float time)
        {
            Init(start, inc, time, 0, 0, false);
        }
        public FloatAnimParam(float start, float inc)
        {
            Init(start, inc, 0, 0, 0, false);
        }
        public FloatAnimParam(float start)
        {
            Init(start, 0, 0, 0, 0, false);
        }
        public FloatAnimParam()
        {
            Init(0, 0, 0, 0, 0, false);
        }
    }
    /// <summary>
    /// 2D variant that steps once per Update call rather than per second, so its real speed depends
    /// on how often Update runs.
    /// </summary>
    public class Vector2AnimParam : AnimParam
    {
        //interpolatable
        private Vector2 m_curr;
        private Vector2 m_dest;
        /// <summary>
        /// Per-call step; in destination mode it is derived on the assumption of 60 calls per
        /// second.
        /// </summary>
        private Vector2 m_inc;
        private float m_time;

        private float m_ease;
        private bool m_use_dest;
        private TimeSpan m_internal_time;

        public void OverrideCurr(Vector2 over)
        {
            m_curr = over;
        }
        public void OverrideDest(Vector2 dest)
        {
            m_dest = dest;
        }
        public Vector2 Get()
        {
            return m_curr;
        }
        public Vector2 GetDest()
        {
            return m_dest;
        }
        public float GetTimeLeft()
        {
            return m_time;
        }
        public override void Update(GameTime time)
        {
            if (m_updating)
            {
                // Adds the full step every call, without using the elapsed game time.
                m_curr += m_inc;
                if (m_use_dest)
                {
                    // Moves a component onto its target once the absolute remaining gap is less
                    // than that component's step, and zeroes the step so it stops; because the
                    // comparison uses the signed step, it can fire only for a positive step.
                    if (System.Math.Abs(m_curr.X - m_dest.X) < m_inc.X)
                    {
                        m_inc.X = 0;
                        m_curr.X = m_dest.X;
                    }
                    if (System.Math.Abs(m_curr.Y - m_dest.Y) < m_inc.Y)
                    {
                        m_inc.Y = 0;
                        m_curr.Y = m_dest.Y;
                    }
                }
                // Both steps zeroed, whether by snapping or from the start, means the move is
                // finished.
                if (m_inc.Length() == 0)
                {
                    m_updating = false;
                    Done();
                }
                if (m_time > 0)
                {
                    // The timer counts down a fixed 1/60 s per call, matching the frame count used
                    // when the step is derived.
                    m_time -= 1.0f / 60;
                    if (m_time <= 0)
                    {
                        m_updating = false;
                        m_curr.X = m_dest.X;
                        m_curr.Y = m_dest.Y;
                        Done();
                    }
                }
            }
        }
        /// <summary>
        /// Gated on the running flag like the color version, so setters cannot retarget a running
        /// move.
        /// </summary>
        private void MaybeKickoffAnim()
        {
            if (m_updating)
            {
                return;
            }
            else if (!m_use_dest)
            {
                if (m_time != 0)
                {
                    m_updating = true;
                }
            }
            else
            {
                if (m_time != 0 && m_curr != m_dest)
                {
                    // Divides the gap by the frame count m_time*60; e.g. moving X from 0 to 30 in
                    // 0.5 s gives 30 frames and a step of 1 per call.
                    m_inc.X = (m_dest.X - m_curr.X) / (m_time*60);
                    m_inc.Y = (m_dest.Y - m_curr.Y) / (m_time * 60);
                    m_updating = true;
                }
            }
        }
        public void SetCurr(Vector2 curr)
        {
            m_curr = curr;
            MaybeKickoffAnim();
        }
        public void SetDest(Vector2 dest)
        {
            m_dest = dest;
            MaybeKickoffAnim();
        }
        public void SetInc(Vector2 inc)
        {
            m_inc = inc;
            MaybeKickoffAnim();
        }
        public void SetTime(float time)
        {
            m_time = time;
            MaybeKickoffAnim();
        }
        public void SetEase(float ease)
        {
            m_ease = ease;
            MaybeKickoffAnim();
        }
        public void SetActive(bool active)
        {
            m_updating = active;
        }
        private void Init(Vector2 start, Vector2 inc, float time, Vector2 dest,
            float ease, bool use)
        {
            m_done_cb = new ScreenAnimCallback(DefaultAnimCallback);

            m_internal_time = new TimeSpan(0);

            m_curr = start;
            m_dest = dest;
            m_inc = inc;
            m_time = time;

            m_ease = ease;
            m_use_dest = use;

            MaybeKickoffAnim();
        }

        public Vector2AnimParam(Vector2 start, Vector2 inc, Vector2 dest, float time, float ease)
        {
            Init(start, inc, time, dest, ease, true);
        }
        public Vector2AnimParam(Vector2 start, Vector2 inc, Vector2 dest, float time)
        {
            Init(start, inc, time, dest, 0, true);
        }
        public Vector2AnimParam(Vector2 start, Vector2 inc, float time)
        {
            Init(start, inc, time, new Vector2(0.0f), 0, false);
        }
        public Vector2AnimParam(Vector2 start, Vector2 inc)
        {
            Init(start, inc, 0, new Vector2(0.0f), 0, false);
        }
        public Vector2AnimParam(Vector2 start)
        {
            Init(start, new Vector2(0.0f), 0, new Vector2(0.0f), 0, false);
        }
        public Vector2AnimParam()
        {
            Init(new Vector2(0.0f), new Vector2(0.0f), 0, new Vector2(0.0f), 0, false);
        }
    }

    /// <summary>
    /// 3D variant using per-second steps like the float version; it recomputes the step on every
    /// setter and guards against infinite steps.
    /// </summary>
    public class Vector3AnimParam : AnimParam
    {
        //interpolatable
        private Vector3 m_curr;
        private Vector3 m_dest;
        private Vector3 m_inc;
        private float m_time;

        private float m_ease;
        private bool m_use_dest;
        private TimeSpan m_internal_time;

        public void OverrideCurr(Vector3 over)
        {
            m_curr = over;
        }
        public void OverrideDest(Vector3 dest)
        {
            m_dest = dest;
        }
        public Vector3 Get()
        {
            return m_curr;
        }
        public Vector3 GetDest()
        {
            return m_dest;
        }
        public float GetTimeLeft()
        {
            return m_time;
        }
        public override void Update(GameTime time)
        {
            if (m_updating)
            {
                // Scales the per-second step by the frame's elapsed seconds.
                m_curr += m_inc * Convert.ToSingle(time.ElapsedGameTime.TotalSeconds);
                if (m_inc.Length() == 0)
                {
                    m_updating = false;
                    Done();
                }
                if (m_time > 0)
                {
                    m_time -= Convert.ToSingle(time.ElapsedGameTime.TotalSeconds);
                    if (m_time <= 0)
                    {
                        m_curr = m_dest;
                        m_updating = false;
                        Done();
                    }
                }
            }
        }
        /// <summary>
        /// Not gated on the running flag, so in destination mode any setter recomputes the step
        /// from the current value and the time left.
        /// </summary>
        private void MaybeKickoffAnim()
        {
            if (!m_use_dest)
            {
                if (m_time != 0)
                {
                    m_updating = true;
                }
            }
            else
            {
                if (m_time != 0 && m_curr != m_dest)
                {
                    m_inc.X = (m_dest.X - m_curr.X) / m_time;
                    // A very small nonzero m_time can make the quotient overflow to infinity; that
                    // component then gets no step and reaches its target only when the timer runs
                    // out and sets it.
                    if (float.IsInfinity(m_inc.X))
                    {
                        m_inc.X = 0;
                    }
                    m_inc.Y = (m_dest.Y - m_curr.Y) / m_time;
                    if (float.IsInfinity(m_inc.Y))
                    {
                        m_inc.Y = 0;
                    }
                    m_inc.Z = (m_dest.Z - m_curr.Z) / m_time;
                    if (float.IsInfinity(m_inc.Z))
                    {
                        m_inc.Z = 0;
                    }
                    m_updating = true;
                }
            }
        }
        public void SetCurr(Vector3 curr)
        {
            m_curr = curr;
            MaybeKickoffAnim();
        }
        public void SetDest(Vector3 dest)
        {
            m_dest = dest;
            MaybeKickoffAnim();
        }
        public void SetInc(Vector3 inc)
        {
            m_inc = inc;
            MaybeKickoffAnim();
        }
        public void SetTime(float time)
        {
            m_time = time;
            MaybeKickoffAnim();
        }
        public void SetEase(float ease)
        {
            m_ease = ease;
            MaybeKickoffAnim();
        }
        public void SetActive(bool active)
        {
            m_updating = active;
        }
        /// <summary>
        /// Returns the same flag as IsUpdating.
        /// </summary>
        public bool GetActive()
        {
            return m_updating;
        }
        /// <summary>
        /// Clears the running flag before kickoff, then starts only if the time and destination
        /// settings call for it.
        /// </summary>
        private void Init(Vector3 start, Vector3 inc, float time, Vector3 dest,
            float ease, bool use)
        {
            m_done_cb = new ScreenAnimCallback(DefaultAnimCallback);

            m_internal_time = new TimeSpan(0);

            m_curr = start;
            m_dest = dest;
            m_inc = inc;
            m_time = time;

            m_ease = ease;
            m_use_dest = use;

            m_updating = false;
            
            MaybeKickoffAnim();
        }

        public Vector3AnimParam(Vector3 start, Vector3 inc, Vector3 dest, float time, float ease)
        {
            Init(start, inc, time, dest, ease, true);
        }
        public Vector3AnimParam(Vector3 start, Vector3 inc, Vector3 dest, float time)
        {
            Init(start, inc, time, dest, 0, true);
        }
        public Vector3AnimParam(Vector3 start, Vector3 inc, float time)
        {
            Init(start, inc, time, new Vector3(0.0f), 0, false);
        }
        public Vector3AnimParam(Vector3 start, Vector3 inc)
        {
            Init(start, inc, 0, new Vector3(0.0f), 0, false);
        }
        public Vector3AnimParam(Vector3 start)
        {
            Init(start, new Vector3(0.0f), 0, new Vector3(0.0f), 0, false);
        }
        public Vector3AnimParam()
        {
            Init(new Vector3(0.0f), new Vector3(0.0f), 0, new Vector3(0.0f), 0, false);
        }
    }
}
